/*
 * Streams an HTTP(S) response body into a file in 80 KB chunks and reports progress as a fraction
 * from 0 to 1. It returns a status with error text instead of throwing. If a failure happens after
 * the file was created, the partial file is deleted, and the token decides whether the failure is
 * reported as a cancellation. One HttpClient serves every download of an instance and is released
 * in Dispose.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BRAVEBEX.Definitions.Web
{
    /// <summary>Downloads files over HTTP(S) with progress and cancellation.</summary>
    public sealed class QSHttpClient : IHttpClient
    {
        private readonly HttpClient _client = new HttpClient();

        public async Task<(DownloadStatus statusCode, string error)> DownloadFile(string url, string targetPath, CancellationToken token, IProgress<float>? progress = null)
        {
            // Set only after File.Create succeeds, so an error before that, such as a failed
            // request, leaves any existing file at targetPath in place.
            bool targetCreated = false;
            try
            {
                using HttpResponseMessage response = await _client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token);
                if (!response.IsSuccessStatusCode)
                    return (DownloadStatus.ERROR, $"{(int)response.StatusCode} {response.ReasonPhrase}");

                // With no Content-Length header total is 0, so only the final 1 is reported; for a
                // 1,000,000-byte body the first 81,920-byte read reports 0.08192.
                long total = response.Content.Headers.ContentLength ?? 0;
                await using (Stream source = await response.Content.ReadAsStreamAsync(token))
                await using (FileStream target = File.Create(targetPath))
                {
                    targetCreated = true;
                    byte[] buffer = new byte[81920];
                    long done = 0;
                    int read;
                    while ((read = await source.ReadAsync(buffer, token)) > 0)
                    {
                        await target.WriteAsync(buffer.AsMemory(0, read), token);
                        done += read;
                        if (total > 0)
                            progress?.Report((float)done / total);
                    }
                }
                // Reported even when the length was unknown, so listeners always see completion.
                progress?.Report(1);
                return (DownloadStatus.SUCCESS, string.Empty);
            }
            catch (Exception ex)
            {
                if (targetCreated)
                    DeletePartialFile(targetPath);
                // Any exception while the token is cancelled is reported as CANCELLED, whatever
                // its actual cause.
                return token.IsCancellationRequested
                    ? (DownloadStatus.CANCELLED, "Download cancelled")
                    : (DownloadStatus.ERROR, ex.Message);
            }
        }

        /// <summary>
        /// Deletion errors are swallowed so that the original failure is the one returned.
        /// </summary>
        private static void DeletePartialFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
