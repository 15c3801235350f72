/*
 * Bindable state of one overlay layer. Its path, name and type are fixed at initialization, while
 * visibility and the no-data setting can be changed later and raise change notifications.
 */
using Esri.ArcGISRuntime.Mapping;
using Prism.Mvvm;

namespace BRAVEBEX.Maps.Manager;

class UserOverlayLayer : BindableBase
{
    /// <summary>
    /// The id joins a prefix, the file path and the given id; for example, path "a.tif" and id "1"
    /// give "qbase_a.tif_1".
    /// </summary>
    public string MakeLayerId(string currentId) => $"qbase_{FilePath}_{currentId}";

    private string _filePath = "";
    public string FilePath
    {
        get => _filePath;
        init => SetProperty(ref _filePath, value);
    }

    private string _name = "";
    public required string Name
    {
        get => _name;
        init => SetProperty(ref _name, value);
    }

    private FileType _fileType;
    public required FileType FileType
    {
        get => _fileType;
        init => SetProperty(ref _fileType, value);
    }

    /// <summary>
    /// New layers start out visible.
    /// </summary>
    private bool _isVisible = true;
    public bool IsVisible
    {
        get => _isVisible;
        set => SetProperty(ref _isVisible, value);
    }

    private NoDataValue _noDataValue;
    public NoDataValue NoDataValue
    {
        get => _noDataValue;
        set => SetProperty(ref _noDataValue, value);
    }
}
