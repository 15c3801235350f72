/*
 * Tracks which map-scene view model the main view shows, starting with the injected instance.
 * ExchangeShownMapScene swaps in a new one, logs whether the map is shown, publishes
 * MapReRenderedByEsriEvent and returns the previous value.
 */
using log4net;
using Prism.Events;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Maps.Abstractions;
using System.Runtime.CompilerServices;

namespace BRAVEBEX.Maps.MapManagement.ViewModels;

internal class MapAccessVM: QSINotifyPropertyChanged, IMapAccessVM
{
    protected static readonly ILog log =
        LogManager.GetLogger(typeof(MapAccessVM));

    private MapSceneVM _shownMapSceneVM;
    public MapSceneVM ShownMapSceneVM
    {
        get => _shownMapSceneVM;
        set => SetProperty(ref _shownMapSceneVM, value);
    }

    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// The fixed instance used as the reference for deciding whether the main view shows the map.
    /// </summary>
    private readonly MapSceneVM _mapSceneVM;

    public MapAccessVM(MapSceneVM mapSceneVM, IEventAggregator eventAggregator)
    {
        _mapSceneVM = mapSceneVM;
        ShownMapSceneVM = mapSceneVM;
        _eventAggregator = eventAggregator;
    }

    /// <summary>
    /// A null or non-MapSceneVM argument leaves ShownMapSceneVM null through the "as" cast. The map
    /// counts as shown only when the injected instance is set again. The event is published on
    /// every call.
    /// </summary>
    public object? ExchangeShownMapScene(object obj)
    {
        var oldMapSceneVM = ShownMapSceneVM;
        ShownMapSceneVM = obj as MapSceneVM;
        if (ShownMapSceneVM != null && ShownMapSceneVM == _mapSceneVM)
        {
            log.Debug("Main view displays map");
        }
        else
        {
            log.Debug("Main view does not display map");
        }

        _eventAggregator.GetEvent<MapReRenderedByEsriEvent>().Publish();

        return oldMapSceneVM;
    }
}
