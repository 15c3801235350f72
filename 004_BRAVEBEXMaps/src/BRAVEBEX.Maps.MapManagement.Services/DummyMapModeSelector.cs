/*
 * Implements the map mode selector contract with a fixed state: the map is always reported as 2D,
 * 3D is reported as not allowed, and assigning Is2DMode has no effect.
 */
using Esri.ArcGISRuntime.UI.Controls;
using Esri.ArcGISRuntime.Mapping;
using Prism.Mvvm;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.ESRI;
using BRAVEBEX.Maps.MapManagement.ViewModels;
using System;
using BRAVEBEX.Definitions.Maps;
using BRAVEBEX.ImageUtilsNS;
using SkiaSharp;
using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.UI;
using BRAVEBEX.Maps.Abstractions.Viewing;
using System.ComponentModel;
using Prism.Events;

namespace BRAVEBEX.Maps.MapManagement.Services
{
    class DummyMapModeSelector : IMapModeSelector
    {
        /// <summary>
        /// The empty setter lets bindings write to the property without error, while the getter
        /// keeps returning true.
        /// </summary>
        public bool Is2DMode { get => true; set { } }
        public bool Is3DAllowed { get => false; set => throw new NotImplementedException(); }

        public event Action<bool> MapModeChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public void SetMapMode(MapMode requestedMapMode)
        {
            throw new NotImplementedException();
        }

        public void ToggleMapMode()
        {
            throw new NotImplementedException();
        }
    }
}
