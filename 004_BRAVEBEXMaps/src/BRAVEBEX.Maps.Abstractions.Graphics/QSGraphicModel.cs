/*
 * Base state of every graphic handed to the graphics service, with change events for geometry,
 * visibility and selection. Visibility and selection go through Set and fire only on a real
 * change. Geometry fires on every assignment, and the other properties fire nothing.
 */
using System;
using System.Collections.Generic;
using BRAVEBEX.Definitions.Geodesy;

namespace BRAVEBEX.Maps.Abstractions.Graphics
{
    /// <summary>
    /// What another module wants drawn; IGraphicsService turns it into map/scene graphics
    /// and follows the change events below.
    /// </summary>
    public abstract class QSGraphicModel
    {
        private List<GeoPosition> _geometry = new List<GeoPosition>();
        private bool _isVisible = true;
        private bool _isSelected;

        public event Action<QSGraphicModel>? GeometryChanged;
        public event Action<QSGraphicModel>? IsVisibleChanged;
        public event Action<QSGraphicModel>? IsSelectedChanged;

        /// <summary>Object the graphic stands for (picking returns it).</summary>
        public object? Owner { get; set; }
        /// <summary>
        /// Attributes is get-only, so callers fill this one dictionary, and changes to it raise no
        /// event.
        /// </summary>
        public Dictionary<string, object> Attributes { get; } = new Dictionary<string, object>();
        public QSOverlayType Type { get; set; }
        public QSGraphicSurface Surface { get; set; } = QSGraphicSurface.SurfaceMapAndScene;
        public QSGeometryType GeometryType { get; set; }
        /// <summary>-1 leaves the Esri default.</summary>
        public int ZIndex { get; set; } = -1;

        public List<GeoPosition> Geometry
        {
            get => _geometry;
            // Editing the current list in place raises no event, so assign a list when listeners
            // must react.
            set { _geometry = value; GeometryChanged?.Invoke(this); }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set { if (Set(ref _isVisible, value)) IsVisibleChanged?.Invoke(this); }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set { if (Set(ref _isSelected, value)) IsSelectedChanged?.Invoke(this); }
        }

        /// <summary>
        /// Compares with the default equality comparer. For example, setting IsSelected to false
        /// while it is already false returns false and raises nothing.
        /// </summary>
        protected static bool Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            return true;
        }
    }
}
