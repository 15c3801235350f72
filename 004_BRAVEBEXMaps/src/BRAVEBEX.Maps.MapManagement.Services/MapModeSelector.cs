/*
 * Tracks whether the map is shown in 2D or 3D and switches MapSceneVM between them. ToggleMapMode
 * flips Is2DMode first, which raises a property change and MapModeChanged, and then awaits
 * MapSceneVM.Show with the new 2D flag. If Show fails, the mode is reset from
 * MapSceneVM.IsMapShown. SetMapMode toggles only when the requested mode differs from the current
 * one.
 */
using System;
using Esri.ArcGISRuntime.UI.Controls;
using Esri.ArcGISRuntime.Mapping;
using Prism.Mvvm;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.ESRI;
using BRAVEBEX.Maps.MapManagement.ViewModels;
using BRAVEBEX.Definitions.Maps;
using BRAVEBEX.ImageUtilsNS;
using SkiaSharp;
using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.UI;
using BRAVEBEX.Maps.Abstractions.Viewing;
using log4net;

namespace BRAVEBEX.Maps.MapManagement.Services
{
    class MapModeSelector : BindableBase, IMapModeSelector
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MapModeSelector));

        public event Action<bool> MapModeChanged;
        public bool Is2DMode
        {
            get => _is2DMode;
            set
            {
                // Listeners are notified only on a real change, so the rollback in ToggleMapMode
                // stays silent when the state already matches.
                if (value != _is2DMode)
                {
                    _is2DMode = value;
                    RaisePropertyChanged();
                    MapModeChanged?.Invoke(_is2DMode);
                }
            }
        }

        public bool Is3DAllowed
        {
            get => _is3DAllowed;
            set => SetProperty(ref _is3DAllowed, value);
        }

        private readonly MapSceneVM _mapSceneVM;

        private bool _is2DMode = true;
        private bool _is3DAllowed = true;

        public MapModeSelector(MapSceneVM mapSceneVM)
        {
            _mapSceneVM = mapSceneVM;
        }

        public async void ToggleMapMode()
        {
            // Switching from 2D to 3D is refused while 3D is disallowed, but leaving 3D for 2D
            // still works.
            if (Is2DMode && !Is3DAllowed)
                return;

            Is2DMode = !Is2DMode;

            try
            {
                if (Is2DMode)
                {
                    await _mapSceneVM.Show(true);
                }
                else
                {
                    await _mapSceneVM.Show(false);
                }
            }
            catch (Exception e)
            {
                log.Error("Error switching map mode: " + e.Message);
                // Restores Is2DMode to what the scene view model reports as shown, which raises
                // MapModeChanged again if the value differs.
                Is2DMode = _mapSceneVM.IsMapShown;
            }
        }

        public void SetMapMode(MapMode requestedMapMode)
        {
            if (requestedMapMode != CurrentMapMode())
            {
                ToggleMapMode();
            }
        }

        MapMode CurrentMapMode() => Is2DMode ? MapMode.MapMode2D : MapMode.MapMode3D;

    }
}
