/*
 * Adds a symbol style and active and prominence settings to the base graphic model, each announced
 * by its own event. IsActive and Prominence go through Set and notify only on change, while
 * SymbolStyle notifies on every assignment.
 */
using System;

namespace BRAVEBEX.Maps.Abstractions.Graphics
{
    public class ShapeGraphicModel : QSGraphicModel
    {
        private QSSymbolStyle? _symbolStyle;
        private bool _isActive = true;
        private double _prominence = 1.0;

        public event Action<ShapeGraphicModel>? SymbolStyleChanged;
        public event Action<ShapeGraphicModel>? IsActiveChanged;
        public event Action<ShapeGraphicModel>? ProminenceChanged;

        public QSSymbolStyle? SymbolStyle
        {
            get => _symbolStyle;
            // Changing fields of the current QSSymbolStyle in place raises nothing; assign the
            // style again to notify.
            set { _symbolStyle = value; SymbolStyleChanged?.Invoke(this); }
        }

        /// <summary>Inactive shapes are drawn faint (alpha 50) unless Prominence is below 1.</summary>
        public bool IsActive
        {
            get => _isActive;
            set { if (Set(ref _isActive, value)) IsActiveChanged?.Invoke(this); }
        }

        /// <summary>Opacity factor 0..1; below 1 it overrides the colour's alpha.</summary>
        public double Prominence
        {
            get => _prominence;
            set { if (Set(ref _prominence, value)) ProminenceChanged?.Invoke(this); }
        }
    }
}
