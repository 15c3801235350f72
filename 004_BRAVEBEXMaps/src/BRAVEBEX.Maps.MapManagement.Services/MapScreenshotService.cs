/*
 * Produces a small base64 thumbnail of whichever main view is on screen. TakeScreenshot has
 * MapSceneVM prepare its screenshot view for 2D or 3D and copies the visible MapView or SceneView
 * setup into it. It then waits for drawing to finish or for two seconds, exports the image and
 * converts its BGRA pixels to a Skia image. The image is resized to 300 by 200 and encoded. Any
 * exception after the setup copy yields an empty string.
 */
using System;
using Esri.ArcGISRuntime.UI.Controls;
using Esri.ArcGISRuntime.Mapping;
using Prism.Mvvm;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.ESRI;
using BRAVEBEX.Maps.MapManagement.ViewModels;
using System.Threading.Tasks;
using BRAVEBEX.Definitions.Maps;
using BRAVEBEX.ImageUtilsNS;
using SkiaSharp;
using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.UI;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace BRAVEBEX.Maps.MapManagement.Services
{
    class MapScreenshotService : IMapScreenshotService
    {
        private readonly MapView _mapView;
        private readonly SceneView _sceneView;
        private readonly MapSceneVM _mapSceneVM;

        public MapScreenshotService(EsriViews mainMapContext, MapSceneVM mapSceneVM)
        {
            _mapView = mainMapContext.MapView;
            _sceneView = mainMapContext.SceneView;
            _mapSceneVM = mapSceneVM;
        }

        /// <summary>
        /// Completes at once if the view has already drawn. Otherwise it completes on the first
        /// Completed draw status or after 2000 ms, whichever comes first, so a view that never
        /// finishes drawing cannot block the screenshot.
        /// </summary>
        private static Task WaitForRenderCompleteAsync(GeoView geoView)
        {
            var tcs = new TaskCompletionSource<object>();

            if (geoView.DrawStatus == DrawStatus.Completed)
                tcs.SetResult(null);
            else
            {
                var cts = new System.Threading.CancellationTokenSource(2000);
                // TrySetResult is used because either the timeout or the draw event may finish the
                // task first, and the later call then does nothing.
                cts.Token.Register(() => tcs.TrySetResult(null));

                // Assigned null first so the lambda can refer to itself when unsubscribing.
                EventHandler<DrawStatusChangedEventArgs> onDrawStatusChangedHandler = null;
                onDrawStatusChangedHandler = (s, e) =>
                {
                    if (e.Status == DrawStatus.Completed)
                    {
                        geoView.DrawStatusChanged -= onDrawStatusChangedHandler;

                        tcs.TrySetResult(null);
                    }
                };
                geoView.DrawStatusChanged += onDrawStatusChangedHandler;
            }
            return tcs.Task;
        }

        public async Task<string> TakeScreenshot()
        {
            double aspectRatio = 1.5;
            // The scene view's visibility decides both which view is copied and which mode the
            // screenshot view is set to.
            bool mode3D = _sceneView.IsVisible;

            var stopWatch = Stopwatch.StartNew();
            _mapSceneVM.SetScreenshotView(mode3D);
            await EsriMapSetup.CopyMapSetup(_mapSceneVM.ScreenshotGeoView, mode3D ? _sceneView : _mapView);
            stopWatch.Stop();

            string TempMissionImage = "";
            try
            {
                await WaitForRenderCompleteAsync(_mapSceneVM.ScreenshotGeoView);
                
                var esriRuntimeImage = await _mapSceneVM.ScreenshotGeoView.ExportImageAsync();
                if (esriRuntimeImage != null)
                {
                    if (esriRuntimeImage.LoadStatus != LoadStatus.Loaded)
                    {
                        await esriRuntimeImage.LoadAsync();
                    }


                    using (var stream = await esriRuntimeImage.GetRawBufferAsync())
                    using (var ms = new System.IO.BinaryReader(stream))
                    {
                        // Reads the whole raw buffer, which ImageFromPixelDataBGRA interprets as
                        // BGRA pixels of the export's Width and Height.
                        var buffer = ms.ReadBytes((int)stream.Length);

                        using var image = ImageUtils.ImageFromPixelDataBGRA(buffer, esriRuntimeImage.Width, esriRuntimeImage.Height);

                        if (image != null)
                        {
                            using var bitmap = SKBitmap.FromImage(image);

                            int screenShotHeight = 200;
                            // The width follows from the fixed ratio: 200 × 1.5 = 300, so every
                            // export is scaled to 300 × 200 whatever its own proportions.
                            int screenShotWidth = (int)(screenShotHeight * aspectRatio);

                            using var resizedBitmapImage = bitmap.Resize(new SKImageInfo(screenShotWidth, screenShotHeight), new SKSamplingOptions(SKCubicResampler.Mitchell));
                            resizedBitmapImage.SetImmutable();

                            using var resizedImage = SKImage.FromBitmap(resizedBitmapImage);


                            TempMissionImage = ImageUtils.ImageToBase64(resizedImage);
                        }
                    }
                }
            }
            catch { }

            return TempMissionImage;
        }
    }
}
