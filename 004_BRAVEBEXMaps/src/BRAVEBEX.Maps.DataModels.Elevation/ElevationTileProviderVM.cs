using BRAVEBEX.Definitions.General;

namespace BRAVEBEX.Maps.DataModels.Elevation
{
    /// <summary>User's choice whether DEM tiles may be downloaded (read when the DisallowDemTileDownloads feature is on).</summary>
    public class ElevationTileProviderVM : QSINotifyPropertyChanged
    {
        private bool _isTileDownloadAllowed;

        public bool IsTileDownloadAllowed
        {
            get => _isTileDownloadAllowed;
            set => SetProperty(ref _isTileDownloadAllowed, value);
        }
    }
}
