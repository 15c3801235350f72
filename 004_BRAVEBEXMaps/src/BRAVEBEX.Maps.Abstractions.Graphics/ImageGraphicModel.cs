/*
 * Holds the display state of a picture marker and raises a separate event per property when its
 * value changes, so listeners can update only that part of the symbol. Every setter raises its
 * event only when Set reports a change. Replacing the image raises NameChanged. Heading and map
 * rotation both raise HeadingChanged because the heading read back is derived from both.
 */
using System;
using SkiaSharp;

namespace BRAVEBEX.Maps.Abstractions.Graphics
{
    /// <summary>Picture marker; the image is also the key of its cached symbol.</summary>
    public class ImageGraphicModel : QSGraphicModel
    {
        private SKImage? _image;
        private double _heading;
        private double _pitch;
        private double _roll;
        /// <summary>
        /// Fully opaque by default.
        /// </summary>
        private double _opacity = 1.0;
        private double _mapRotation;

        public event Action<ImageGraphicModel>? NameChanged;
        public event Action<ImageGraphicModel>? HeadingChanged;
        public event Action<ImageGraphicModel>? PitchChanged;
        public event Action<ImageGraphicModel>? RollChanged;
        public event Action<ImageGraphicModel>? OpacityChanged;

        public SKImage? Image
        {
            get => _image;
            set { if (Set(ref _image, value)) NameChanged?.Invoke(this); }
        }

        /// <summary>
        /// Size and offset are plain properties and raise no event when changed.
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }

        /// <summary>When true, map rotations are followed so the picture keeps pointing along its heading.</summary>
        public bool IsMapRotationObserved { get; set; }

        /// <summary>Symbol angle on screen: heading minus the map rotation being followed.</summary>
        public double Heading
        {
            // Example: heading 90 with map rotation 30 reads as 60, while the setter stores the
            // unadjusted heading, so a value read here differs from the stored one whenever the
            // rotation is non-zero.
            get => _heading - _mapRotation;
            set { if (Set(ref _heading, value)) HeadingChanged?.Invoke(this); }
        }

        public double MapRotation
        {
            get => _mapRotation;
            // A new rotation changes what Heading returns, hence HeadingChanged rather than an
            // event of its own.
            set { if (Set(ref _mapRotation, value)) HeadingChanged?.Invoke(this); }
        }

        public double Pitch
        {
            get => _pitch;
            set { if (Set(ref _pitch, value)) PitchChanged?.Invoke(this); }
        }

        public double Roll
        {
            get => _roll;
            set { if (Set(ref _roll, value)) RollChanged?.Invoke(this); }
        }

        public double Opacity
        {
            get => _opacity;
            set { if (Set(ref _opacity, value)) OpacityChanged?.Invoke(this); }
        }
    }
}
