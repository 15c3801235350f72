using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BRAVEBEX.Maps.Abstractions.Graphics
{
    /// <summary>A WPF control drawn on the map as a picture marker (rendered to PNG).</summary>
    public class UserControlGraphicModel : QSGraphicModel
    {
        private readonly FrameworkElement _view;
        private byte[]? _png;
        private double _heading;
        private double _mapRotation;
        private bool _renderUserControl;

        public event Action<UserControlGraphicModel>? UIElementChanged;

        public UserControlGraphicModel(FrameworkElement view)
        {
            _view = view;
        }

        public int Width { get; set; } = 100;
        public int Height { get; set; } = 100;
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public bool IsMapRotationObserved { get; set; }

        /// <summary>The last rendering as a PNG stream (a fresh stream per read), null before RenderView.</summary>
        public Stream? FS => _png == null ? null : new MemoryStream(_png, false);

        /// <summary>Symbol angle on screen: heading minus the map rotation being followed.</summary>
        public double Heading
        {
            get => _heading - _mapRotation;
            set { if (Set(ref _heading, value)) UIElementChanged?.Invoke(this); }
        }

        public double MapRotation
        {
            get => _mapRotation;
            set { if (Set(ref _mapRotation, value)) UIElementChanged?.Invoke(this); }
        }

        /// <summary>Set true to render the control again and update its symbol; the service resets it.</summary>
        public bool RenderUserControl
        {
            get => _renderUserControl;
            set
            {
                _renderUserControl = value;
                if (value)
                {
                    RenderView();
                    UIElementChanged?.Invoke(this);
                }
            }
        }

        public void RenderView()
        {
            var size = new Size(Width, Height);
            _view.Measure(size);
            _view.Arrange(new Rect(size));
            _view.UpdateLayout();
            var bitmap = new RenderTargetBitmap(Width, Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(_view);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using var stream = new MemoryStream();
            encoder.Save(stream);
            _png = stream.ToArray();
        }
    }
}
