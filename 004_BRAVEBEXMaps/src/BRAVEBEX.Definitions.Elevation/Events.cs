using Prism.Events;

namespace BRAVEBEX.Definitions.Elevation
{
    /// <summary>Payload: path of a user elevation file and whether it is now active.</summary>
    public class CustomElevationFileActiveChanged : PubSubEvent<(string tileFilePath, bool active)> { }

    /// <summary>Payload: path of a user elevation file and whether it should become active.</summary>
    public class CustomElevationFileActiveChangeRequested : PubSubEvent<(string tileFilePath, bool active)> { }

    /// <summary>Payload: path of the user elevation file added.</summary>
    public class CustomElevationFileAdded : PubSubEvent<string> { }

    /// <summary>Payload: path of the user elevation file removed.</summary>
    public class CustomElevationFileRemoved : PubSubEvent<string> { }

    /// <summary>The elevation data in use changed (tiles, user files, activation).</summary>
    public class ElevationDataChanged : PubSubEvent { }

    public class ElevationStatusEvent : PubSubEvent<ElevationStatusType> { }

    /// <summary>Payload: tile name, its download status and progress (0..1).</summary>
    public class TileDownloadStatusChangedEvent : PubSubEvent<(string TileName, TileDownloadStatus DownloadStatus, float DownloadProgress)> { }

    public enum ElevationStatusType
    {
        CustomDemTransparentData,
        ElevationDateInconsistentWarning,
        SrtmFileCorrupted,
        SrtmFileError
    }

    public enum TileDownloadStatus
    {
        NotDownloaded,
        Waiting,
        Downloading,
        Downloaded,
        Cancelled,
        Error,
        Unavailable
    }
}
