using System;
using System.Threading;
using System.Threading.Tasks;

namespace BRAVEBEX.Definitions.Web
{
    public enum DownloadStatus
    {
        /// <summary>
        /// SUCCESS is 0, so an unset DownloadStatus reads as success.
        /// </summary>
        SUCCESS,
        ERROR,
        CANCELLED
    }

    public interface IHttpClient : IDisposable
    {
        /// <summary>Downloads <paramref name="url"/> into <paramref name="targetPath"/>, reporting progress from 0 to 1.</summary>
        Task<(DownloadStatus statusCode, string error)> DownloadFile(string url, string targetPath, CancellationToken token, IProgress<float>? progress = null);
    }
}
