// Plain stand-in for the ArcGIS Runtime API (Esri.ArcGISRuntime.Tasks): geocoding finds nothing; tile cache jobs complete at once without downloading.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.ArcGISServices;
using Esri.ArcGISRuntime.Geometry;

namespace Esri.ArcGISRuntime.Tasks
{
    public enum JobStatus { NotStarted, Started, Succeeded, Failed }

    public partial class JobMessage
    {
        public JobMessage(string message) { Message = message; }
        public string Message { get; }
    }

    // A job that runs no work: GetResultAsync marks it succeeded and gives back its result.
    public abstract partial class Job<T>
    {
        private readonly T _result;
        protected Job(T result) { _result = result; }
        public JobStatus Status { get; private set; } = JobStatus.NotStarted;
        public int Progress { get; private set; }
        public IList<JobMessage> Messages { get; } = new List<JobMessage>();
        public event EventHandler<JobStatus> StatusChanged;
        public event EventHandler ProgressChanged;
        public Task<T> GetResultAsync()
        {
            if (Status == JobStatus.NotStarted)
            {
                Status = JobStatus.Succeeded; StatusChanged?.Invoke(this, Status);
                // Progress jumps from 0 to 100 in one step and Started is never reported, whereas
                // a real job passes through Started and intermediate progress.
                Progress = 100; ProgressChanged?.Invoke(this, EventArgs.Empty);
            }
            return Status == JobStatus.Succeeded ? Task.FromResult(_result) : Task.FromCanceled<T>(new System.Threading.CancellationToken(true));
        }
        public Task<bool> CancelAsync()
        {
            if (Status == JobStatus.Succeeded) return Task.FromResult(false);
            Status = JobStatus.Failed; StatusChanged?.Invoke(this, Status);
            return Task.FromResult(true);
        }
    }
}

namespace Esri.ArcGISRuntime.Tasks.Offline
{
    public partial class ExportTileCacheParameters { }

    public partial class EstimateTileCacheSizeResult
    {
        public long FileSize { get; internal set; }
        public long TileCount { get; internal set; }
    }

    public partial class EstimateTileCacheSizeJob : Job<EstimateTileCacheSizeResult>
    {
        /// <summary>
        /// FileSize and TileCount stay 0 in the estimate, whereas the service computes them for the
        /// requested area.
        /// </summary>
        internal EstimateTileCacheSizeJob() : base(new EstimateTileCacheSizeResult()) { }
    }

    public partial class ExportTileCacheJob : Job<TileCache>
    {
        internal ExportTileCacheJob(string downloadFilePath) : base(new TileCache(downloadFilePath)) { }
    }

    public partial class ExportTileCacheTask
    {
        public static Task<ExportTileCacheTask> CreateAsync(Uri serviceUri) => Task.FromResult(new ExportTileCacheTask());
        /// <summary>
        /// The area of interest and the scale range are ignored, so the parameters carry no extent
        /// or levels.
        /// </summary>
        public Task<ExportTileCacheParameters> CreateDefaultExportTileCacheParametersAsync(Geometry.Geometry areaOfInterest, double minScale, double maxScale) =>
            Task.FromResult(new ExportTileCacheParameters());
        public EstimateTileCacheSizeJob EstimateTileCacheSize(ExportTileCacheParameters parameters) => new EstimateTileCacheSizeJob();
        public ExportTileCacheJob ExportTileCache(ExportTileCacheParameters parameters, string downloadFilePath) => new ExportTileCacheJob(downloadFilePath);
    }
}

namespace Esri.ArcGISRuntime.Tasks.Geocoding
{
    public partial class SuggestResult
    {
        public string Label { get; internal set; }
    }

    public partial class GeocodeResult
    {
        public MapPoint DisplayLocation { get; internal set; }
    }

    public partial class LocatorTask
    {
        public static Task<LocatorTask> CreateAsync(Uri uri) => Task.FromResult(new LocatorTask());
        public Task<IReadOnlyList<SuggestResult>> SuggestAsync(string searchText) => Task.FromResult<IReadOnlyList<SuggestResult>>(Array.Empty<SuggestResult>());
        public Task<IReadOnlyList<GeocodeResult>> GeocodeAsync(string searchText) => Task.FromResult<IReadOnlyList<GeocodeResult>>(Array.Empty<GeocodeResult>());
    }
}
