using Esri.ArcGISRuntime.UI;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Esri.ArcGISRuntime.UI.Controls
{
    using Grid = System.Windows.Controls.Grid;
    /// <summary>
    /// Represents a lightweight overlay onto a GeoView
    ///  <para>
    /// <h1>Requirements</h1>
    /// <b>Namespace: </b> Esri.ArcGISRuntime.UI.Controls
    /// </para>
    /// </summary>
    /// <since>100.2.0</since>
    public class Callout : ContentControl, IViewOverlay
    {
        private const double _radius = 2;
        /// <summary>
        /// _leaderHeight is both the leader's depth and half the width of its base. The base spans
        /// middle ± 15, so it is 30 wide and 15 deep.
        /// </summary>
        private const double _leaderWidth = 30, _leaderHeight = 15;

        private CalloutLeaderPosition _currentPosition = CalloutLeaderPosition.Lower;
        // Visibility variables

        // Most recently updated visibility from the `GeoView`.
        private LocationVisibility _currentVisiblity;

        // Callout alignment variables
        // If the anchor point is outside the current viewport, shift the shape to keep it inside the view
        // and snap back to center when the view has moved back to existing callout width
        private double _verticalShift;
        private double _horizontalShift;
        private double _lastViewWidth;
        private double _lastViewHeight;
        private Point _lastAnchor;

        /// <summary>
        ///Creates an empty instance of <see cref="Callout"/>
        /// </summary>
        /// <since>100.8.0</since>
        public Callout()
        {
            // Left/Top alignment makes the margins computed in RebuildBorder offset the callout
            // from its arranged top-left corner.
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
            DefaultStyleKey = typeof(Callout);
        }

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In its simplest form, this method is called when a control's template is replaced by a new template.
        /// </summary>
        /// <since>100.8.0</since>
        public override void OnApplyTemplate()
        {
            if (GetTemplateChild("PART_ContentArea") is FrameworkElement element)
            {
                element.SizeChanged += ContentArea_SizeChanged;
            }

            base.OnApplyTemplate();
        }

        /// <summary>
        /// When the content area size changes, update the alignment of the balloon shape
        /// </summary>
        /// <since>100.8.0</since>
        private void ContentArea_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CheckAlignment(true);
        }

        /// <summary>
        /// Get the size of the actual content area
        /// </summary>
        /// <since>100.8.0</since>
        private Size GetContentSize()
        {
            // Falls back to the callout itself when the template has no PART_ContentArea. Before
            // the first render, DesiredSize is used.
            var contentArea = GetTemplateChild("PART_ContentArea") as FrameworkElement ?? this;
            return !contentArea.RenderSize.IsEmpty ? contentArea.RenderSize : contentArea.DesiredSize;
        }

        /// <summary>
        /// When the style changes, ensure the callout points to the correct location
        /// </summary>
        /// <since>100.8.0</since>
        protected override void OnStyleChanged(Style oldStyle, Style newStyle)
        {
            base.OnStyleChanged(oldStyle, newStyle);
            CheckAlignment(true);
        }

        private void RebuildBorder()
        {
            var contentSize = GetContentSize();
            var size = new Size(Math.Max(MinWidth, contentSize.Width), Math.Max(MinHeight, contentSize.Height));

            if (GetTemplateChild("PART_Border") is not Path border)
            {
                // Control hasn't been rendered yet - no action required.
                return;
            }

            var position = _currentPosition;

            var leaderUp = position == CalloutLeaderPosition.Upper;
            var leaderRight = position == CalloutLeaderPosition.Right;
            var leaderDown = position == CalloutLeaderPosition.Lower;
            var leaderLeft = position == CalloutLeaderPosition.Left;
            var boxLeft = 0d;
            var boxTop = 0d;
            var boxRight = size.Width;
            var boxBottom = size.Height;
            // An upper or left leader pushes the box down or right by the leader depth, so the
            // leader tip sits at coordinate 0.
            if (leaderUp)
            {
                boxTop += _leaderHeight;
                boxBottom += _leaderHeight;
            }
            else if (leaderLeft)
            {
                boxLeft += _leaderHeight;
                boxRight += _leaderHeight;
            }

            double middle, minBound, maxBound;
            if (leaderLeft || leaderRight)
            {
                // middle is where the tip sits along the leader's edge. Example: width 200 with no
                // shift gives 100, and the leader base runs from 85 to 115.
                middle = (size.Height / 2) + _verticalShift;
                minBound = boxTop;
                maxBound = boxBottom;
            }
            else
            {
                middle = (size.Width / 2) + _horizontalShift;
                minBound = boxLeft;
                maxBound = boxRight;
            }

            // The base is clamped to the box edges, so a large shift can narrow the base but
            // cannot push it past a corner.
            var leaderStart = Math.Max(minBound, middle - _leaderHeight);
            var leaderEnd = Math.Min(maxBound, middle + _leaderHeight);

            var figure = new PathFigure();

            // Top Left Corner (user shape is adjusted up to pointer height when leader position is up)
            var startRadius = (leaderUp || leaderLeft) ? Math.Max(0, Math.Min(_radius, leaderStart - minBound)) : _radius;
            figure.StartPoint = new Point(boxLeft, boxTop + startRadius);
            // The figure is traced clockwise from the top-left corner. Each leader is inserted
            // between the corners of its edge, so reordering these segments makes the outline
            // cross itself.
            figure.Segments.Add(new ArcSegment
            {
                Point = new Point(boxLeft + startRadius, boxTop),
                Size = new Size(startRadius, startRadius),
                RotationAngle = 90.0,
                SweepDirection = SweepDirection.Clockwise,
            });
            // Top Leader
            if (leaderUp)
            {
                figure.Segments.Add(new LineSegment { Point = new Point(leaderStart, boxTop) });
                // When the leader is up, boxLeft is always 0, so the tip lands at y 0 above the
                // shifted box.
                figure.Segments.Add(new LineSegment { Point = new Point(middle, boxLeft) });
                figure.Segments.Add(new LineSegment { Point = new Point(leaderEnd, boxTop) });
            }

            // Top Right Corner (user shape is adjusted up to pointer height when leader position is up) 
            var endRadius = leaderUp ? Math.Max(0, Math.Min(_radius, boxRight - leaderEnd)) : (leaderRight ? Math.Max(0, Math.Min(_radius, leaderStart - minBound)) : _radius);
            figure.Segments.Add(new LineSegment { Point = new Point(boxRight - endRadius, boxTop) });
            figure.Segments.Add(new ArcSegment
            {
                Point = new Point(boxRight, boxTop + endRadius),
                Size = new Size(endRadius, endRadius),
                RotationAngle = 90.0,
                SweepDirection = SweepDirection.Clockwise,
            });

            // Right Leader
            if (leaderRight)
            {
                figure.Segments.Add(new LineSegment { Point = new Point(boxRight, leaderStart) });
                figure.Segments.Add(new LineSegment { Point = new Point(boxRight + _leaderHeight, middle) });
                figure.Segments.Add(new LineSegment { Point = new Point(boxRight, leaderEnd) });
            }

            // Bottom Right Corner
            var bottomRightRadius = (leaderRight || leaderDown) ? Math.Max(0, Math.Min(_radius, boxBottom - leaderEnd)) : _radius;
            figure.Segments.Add(new LineSegment { Point = new Point(boxRight, boxBottom - bottomRightRadius) });
            figure.Segments.Add(new ArcSegment
            {
                Point = new Point(boxRight - bottomRightRadius, boxBottom),
                Size = new Size(bottomRightRadius, bottomRightRadius),
                RotationAngle = 90.0,
                SweepDirection = SweepDirection.Clockwise,
            });

            // Bottom Leader
            if (leaderDown)
            {
                figure.Segments.Add(new LineSegment { Point = new Point(leaderEnd, boxBottom) });
                figure.Segments.Add(new LineSegment { Point = new Point(middle, boxBottom + _leaderHeight) });
                figure.Segments.Add(new LineSegment { Point = new Point(leaderStart, boxBottom) });
            }

            // Bottom Left Corner
            var bottomLeftRadius = leaderDown ? Math.Max(0, Math.Min(_radius, leaderStart - minBound)) :
                                                leaderLeft ? Math.Max(0, Math.Min(_radius, boxBottom - leaderEnd)) : _radius;
            figure.Segments.Add(new LineSegment { Point = new Point(boxLeft + bottomLeftRadius, boxBottom) });
            figure.Segments.Add(new ArcSegment
            {
                Point = new Point(boxLeft, boxBottom - bottomLeftRadius),
                Size = new Size(bottomLeftRadius, bottomLeftRadius),
                RotationAngle = 90.0,
                SweepDirection = SweepDirection.Clockwise,
            });

            // Left Leader
            if (leaderLeft)
            {
                figure.Segments.Add(new LineSegment { Point = new Point(boxLeft, leaderEnd) });
                figure.Segments.Add(new LineSegment { Point = new Point(boxLeft - _leaderHeight, middle) });
                figure.Segments.Add(new LineSegment { Point = new Point(boxLeft, leaderStart) });
            }

            figure.IsClosed = true;
            PathGeometry path = new PathGeometry();
            path.Figures.Add(figure);
            border.Data = path;

            // A negative border margin lets the leader stick out beyond the layout box by its
            // depth.
            border.Margin = new Thickness(leaderLeft ? -_leaderHeight : 0, leaderUp ? -_leaderHeight : 0, leaderRight ? -_leaderHeight : 0, leaderDown ? -_leaderHeight : 0);

            // If a leader position is specified, shift the full content area to point at the right part of the control
            var margin = new Thickness(0);
            // Each case shifts the callout by the tip's offset, so the tip rather than the box
            // corner lands at the arranged origin. Example: Lower with height 100 and middle 100
            // gives Left -100 and Top -115.
            if (leaderLeft)
            {
                margin = new Thickness(_leaderHeight, -middle, -contentSize.Width - _leaderHeight, -middle);
            }
            else if (leaderRight)
            {
                margin = new Thickness(-contentSize.Width - _leaderHeight, -middle, _leaderHeight, -middle);
            }
            else if (leaderDown)
            {
                margin = new Thickness(-middle, -contentSize.Height - _leaderHeight, -(contentSize.Width - middle), _leaderHeight);
            }
            else if (leaderUp)
            {
                margin = new Thickness(-middle, _leaderHeight, -middle, -contentSize.Height - _leaderHeight);
            }
            else if (position == CalloutLeaderPosition.None)
            {
                margin = new Thickness(-middle, contentSize.Height * -0.5, -middle, contentSize.Height * -0.5);
            }

            // Shift the control so the leader is pointing in the right direction
            if (LeaderOffsetY != 0 || LeaderOffsetX != 0)
            {
                // Opposite sides change by the same amount, so the size is kept. A positive X
                // moves the callout right, and a positive Y moves it up.
                margin = new Thickness(margin.Left + LeaderOffsetX, margin.Top - LeaderOffsetY, margin.Right - LeaderOffsetX, margin.Bottom + LeaderOffsetY);
            }
            Margin = margin;
        }


        /// <summary>
        /// Start showing state
        /// </summary>
        /// <since>100.8.0</since>
        internal void StartShowVisualState()
        {
            // RebuildBorder returns early when PART_Border is not available yet.
            _ = VisualStateManager.GoToState(this, "Show", true);

            // Need to rebuild border since it may not have been percolated
            RebuildBorder();
        }

        /// <summary>
        /// Start hide state
        /// </summary>
        /// <since>100.8.0</since>
        internal void StartHideVisualState()
        {
            _ = VisualStateManager.GoToState(this, "Hide", true);
        }

        /// <summary>
        /// Defines the 'LeaderOffsetX' DependencyProperty
        /// </summary>
        /// <since>100.8.0</since>
        public static readonly DependencyProperty LeaderOffsetXProperty =
            DependencyProperty.Register(nameof(LeaderOffsetX), typeof(double), typeof(Callout),
                new PropertyMetadata(0.0, OnLeaderPositionPropertyChanged));

        /// <summary>
        /// Defines the 'LeaderOffsetY' DependencyProperty
        /// </summary>
        /// <since>100.8.0</since>
        public static readonly DependencyProperty LeaderOffsetYProperty =
            DependencyProperty.Register(nameof(LeaderOffsetY), typeof(double), typeof(Callout),
                new PropertyMetadata(0.0, OnLeaderPositionPropertyChanged));

        /// <summary>
        /// Gets or sets the horizontal leader offset. Leaders are shifted right to left. 
        /// </summary>
        /// <remarks>A positive value shifts the leader to the left and a negative value shifts the leader to the right.</remarks>
        /// <value>A value of type Double, where the default value is 0.0.</value>
        /// <since>100.8.0</since>
        public double LeaderOffsetX
        {
            get => (double)GetValue(LeaderOffsetXProperty);
            set => SetValue(LeaderOffsetXProperty, value);
        }

        /// <summary>
        /// Gets or sets the vertical leader offset. Leaders are shifted from top to bottom
        /// </summary>
        /// <remarks>A positive value shifts the leader up and a negative value shifts the leader down.</remarks>
        /// <value>A value of type Double, where the default value is 0.0.</value>
        /// <since>100.8.0</since>
        public double LeaderOffsetY
        {
            get => (double)GetValue(LeaderOffsetYProperty);
            set => SetValue(LeaderOffsetYProperty, value);
        }

        /// <summary>
        /// Defines the LeaderPosition DependencyProperty
        /// </summary>
        /// <since>100.8.0</since>
        public static readonly DependencyProperty LeaderPositionProperty =
            DependencyProperty.Register(nameof(LeaderPosition), typeof(CalloutLeaderPosition), typeof(Callout),
                new PropertyMetadata(CalloutLeaderPosition.Automatic, OnLeaderPositionPropertyChanged));

        /// <since>100.8.0</since>
        /// <inheritdoc />
        public Esri.ArcGISRuntime.Geometry.MapPoint AnchorLocation
        {
            get => GeoView.GetViewOverlayAnchor(this);
            set => GeoView.SetViewOverlayAnchor(this, value);
        }

        /// <summary>
        /// Gets or sets where the callout leader is drawn.
        /// </summary>
        /// <value>A value of type <see cref="CalloutLeaderPosition"/>, where the default value
        /// is <b>CalloutLeaderPosition.Automatic</b>.</value>
        /// <since>100.8.0</since>
        public CalloutLeaderPosition LeaderPosition
        {
            get => (CalloutLeaderPosition)GetValue(LeaderPositionProperty);
            set => SetValue(LeaderPositionProperty, value);
        }

        /// <summary>
        /// Whenever the leader position is changed rebuild the balloon shape
        /// </summary>
        /// <since>100.8.0</since>
        private static void OnLeaderPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Callout).CheckAlignment(true);
        }

        /// <inheritdoc />
        /// <since>100.8.0</since>
        void IViewOverlay.ArrangeOverlay(ViewOverlayArrangeParameters parameters) => OnArrangeOverlay(parameters);

        /// <summary>
        /// Updates the visibility and alignment of the callout from the arrange parameters of the view.
        /// </summary>
        /// <param name="parameters">The arrange parameters provided by the view.</param>
        /// <since>100.8.0</since>
        protected virtual void OnArrangeOverlay(ViewOverlayArrangeParameters parameters)
        {
            UpdateVisibility(parameters.Visibility);
            // Visibility is updated first, so CheckAlignment sees Collapsed and skips work while
            // hidden.
            UpdateAlignment(parameters.ViewportSize.Width, parameters.ViewportSize.Height, parameters.OverlayAnchor);
        }

        /// <summary>
        /// Updates the visibility and visual state of the callout.
        /// </summary>
        /// <since>100.8.0</since>
        internal void UpdateVisibility(LocationVisibility visibility)
        {
            // None and Occluded collapse the callout. Every other value shows it.
            if (visibility == LocationVisibility.None || visibility == LocationVisibility.Occluded)
            {
                // Set the control to not visible
                Visibility = Visibility.Collapsed;
            }
            else
            {
                Visibility = Visibility.Visible;
                // Visual states change only when the visibility value changes.
                if (_currentVisiblity != visibility)
                {
                    if (visibility == LocationVisibility.HiddenByElevation)
                    {
                        _ = VisualStateManager.GoToState(this, "HiddenByElevation", true);
                    }
                    else if ((int)visibility == 0 || visibility == LocationVisibility.Visible)
                    {
                        _ = VisualStateManager.GoToState(this, "Visible", true);
                    }

                    // Need to rebuild border since it may not have been persisted or overwritten
                    if ((int)_currentVisiblity != 0)
                    {
                        RebuildBorder();
                    }
                }
            }
            // The value is stored even while collapsed, so coming back from None or Occluded
            // counts as a change.
            _currentVisiblity = visibility;
        }

        /// <summary>
        /// Stores the latest viewport size and anchor and updates the alignment of the callout.
        /// </summary>
        /// <since>100.8.0</since>
        internal void UpdateAlignment(double viewWidth, double viewHeight, Point anchor)
        {
            // Set the most recently updated values
            _lastViewWidth = viewWidth;
            _lastViewHeight = viewHeight;
            _lastAnchor = anchor;

            CheckAlignment();
        }

        /// <summary>
        /// Chooses the leader position and shift of the callout and rebuilds the border when they change.
        /// </summary>
        /// <since>100.8.0</since>
        private void CheckAlignment(bool forceRebuildBorder = false)
        {
            // Get the most recent size of the content area
            var contentSize = RenderSize;

            // If the size hasn't processed or the content area is collapsed no action required, return.
            if ((contentSize.Width == 0 || contentSize.Height == 0) ||
                (_lastViewWidth == 0 || _lastViewHeight == 0) ||
                Visibility == Visibility.Collapsed)
            {
                return;
            }

            // Default alignment rule
            CalloutLeaderPosition alignment;
            // The mask keeps only the four direction flags. A single direction or None is used as
            // is, and any combination is resolved by least overflow.
            var leaderPosition = LeaderPosition & (CalloutLeaderPosition.Lower | CalloutLeaderPosition.Left | CalloutLeaderPosition.Upper | CalloutLeaderPosition.Right);

            // Check if a single leader position is specified
            if (leaderPosition == CalloutLeaderPosition.Lower ||
                leaderPosition == CalloutLeaderPosition.Left ||
                leaderPosition == CalloutLeaderPosition.Right ||
                leaderPosition == CalloutLeaderPosition.Upper ||
                leaderPosition == CalloutLeaderPosition.None)
            {
                // Arrow is pointing in only one direction
                alignment = leaderPosition;
            }
            else
            {
                // Calculate how much the content overflows the viewport for each leader direction. Will use the smallest overflow
                var overflowLeaderLeft = ((Math.Max(0, contentSize.Height - _lastViewHeight) * contentSize.Width)) + (Math.Max(0, contentSize.Width + _leaderHeight - (_lastViewWidth - _lastAnchor.X)) * Math.Min(contentSize.Height, _lastViewHeight));
                var overflowLeaderRight = (Math.Max(0, contentSize.Height - _lastViewHeight) * contentSize.Width) + (Math.Max(0, contentSize.Width + _leaderHeight - _lastAnchor.X) * Math.Min(contentSize.Height, _lastViewHeight));
                var overflowLeaderLower = (Math.Max(0, contentSize.Width - _lastViewWidth) * contentSize.Height) + (Math.Max(0, contentSize.Height + _leaderHeight - _lastAnchor.Y) * Math.Min(contentSize.Width, _lastViewWidth));
                var overflowLeaderUpper = (Math.Max(0, contentSize.Width - _lastViewWidth) * contentSize.Height) + (Math.Max(0, contentSize.Height + _leaderHeight - (_lastViewHeight - _lastAnchor.Y)) * Math.Min(contentSize.Width, _lastViewWidth));
                var minDistance = double.MaxValue;

                alignment = CalloutLeaderPosition.None;

                // Always point to an allowed direction with the least overflow
                if (overflowLeaderLower < minDistance && leaderPosition.HasFlag(CalloutLeaderPosition.Lower))
                {
                    minDistance = overflowLeaderLower;
                    alignment = CalloutLeaderPosition.Lower;
                }
                if (overflowLeaderUpper < minDistance && leaderPosition.HasFlag(CalloutLeaderPosition.Upper))
                {
                    minDistance = overflowLeaderUpper;
                    alignment = CalloutLeaderPosition.Upper;
                }
                if (overflowLeaderRight < minDistance && leaderPosition.HasFlag(CalloutLeaderPosition.Right))
                {
                    minDistance = overflowLeaderRight;
                    alignment = CalloutLeaderPosition.Right;
                }
                if (overflowLeaderLeft < minDistance && leaderPosition.HasFlag(CalloutLeaderPosition.Left))
                {
                    alignment = CalloutLeaderPosition.Left;
                }
            }

            // Check if a position has changed (shifted or alignment changed) to require a rebuild of the border
            var shifted = _horizontalShift != 0 || _verticalShift != 0;

            // Check the horizontal bounds to see if shifting is required
            var rightOverflow = Math.Max(0, _lastAnchor.X + (contentSize.Width / 2) - _lastViewWidth);
            var leftOverflow = Math.Max(0, (contentSize.Width / 2) - _lastAnchor.X);
            // Example: anchor x 30 with width 200 gives left overflow 70 and a shift of -70,
            // moving the box right so it stays in view. A shift applies only along the leader's
            // edge. Half a pixel or less counts as no shift.
            var horizontalShiftDistance = rightOverflow - leftOverflow;
            var horizontalShifted = (alignment == CalloutLeaderPosition.Upper || alignment == CalloutLeaderPosition.Lower)
                && Math.Abs(horizontalShiftDistance) > 0.5;

            if (horizontalShifted)
            {
                _horizontalShift = horizontalShiftDistance;
            }
            else
            {
                _horizontalShift = 0;
            }

            // Check the vertical bounds to see if shifting is required
            var bottomOverflow = Math.Max(0, _lastAnchor.Y + (contentSize.Height / 2) - _lastViewHeight);
            var topOverflow = Math.Max(0, (contentSize.Height / 2) - _lastAnchor.Y);
            var verticalShiftDistance = bottomOverflow - topOverflow;
            var verticalShifted = (alignment == CalloutLeaderPosition.Left || alignment == CalloutLeaderPosition.Right)
                && Math.Abs(verticalShiftDistance) > 0.5;

            if (verticalShifted)
            {
                _verticalShift = verticalShiftDistance;
            }
            else
            {
                _verticalShift = 0;
            }

            // A rebuild happens only when forced, when the alignment changed, or while a shift is
            // or was active. So every arrange rebuilds while the callout is shifted.
            if (!forceRebuildBorder && alignment == _currentPosition && !(horizontalShifted || verticalShifted || shifted))
            {
                // Position has not changed
                return;
            }

            // Update the balloon shape to point at the anchor point or the sides of the view
            _currentPosition = alignment;
            RebuildBorder();
        }
    }


    ///////////////////////////////////////

    /// <summary>
    /// Displays the text, icon and button of a callout definition
    ///  <para>
    /// <h1>Requirements</h1>
    /// <b>Namespace: </b> Esri.ArcGISRuntime.UI.Controls
    /// </para>
    /// </summary>
    internal class CalloutDefinitionView : Grid
    {
        private readonly TextBlock _text;
        private readonly TextBlock _detailText;

        /// <summary>
        /// Builds the icon, main text, detail text and button of a CalloutDefinition. It must be
        /// constructed on a thread with a synchronization context, because the image continuations
        /// need one.
        /// </summary>
        public CalloutDefinitionView(CalloutDefinition style, Func<Thickness> getCalloutPadding)
        {
            // MaxWidth is applied only when it is positive; NaN and zero leave the grid
            // unconstrained.
            if (!double.IsNaN(style.MaxWidth) && style.MaxWidth > 0)
            {
                MaxWidth = style.MaxWidth;
            }

            // Create Columns and rows for icon, text, and detail text
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            // Main text
            _text = new TextBlock
            {
                Text = style.Text ?? string.Empty,
                FontSize = 15d,
                FontWeight = FontWeights.Bold,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Null or whitespace text collapses the block, so it takes no space in its row.
            _text.Visibility = string.IsNullOrWhiteSpace(style.Text) ? Visibility.Collapsed : Visibility.Visible;
            Children.Add(_text);
            SetColumn(_text, 1);

            // Detailed text
            _detailText = new TextBlock
            {
                Text = style.DetailText ?? string.Empty,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            _detailText.Visibility = string.IsNullOrWhiteSpace(style.DetailText) ? Visibility.Collapsed : Visibility.Visible;
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Children.Add(_detailText);
            SetColumn(_detailText, 1);
            SetRow(_detailText, 1);

            // Display image on left side of the content
            if (style.Icon != null)
            {
                // Create a helper function to handle adding the image to the grid
                void addImage(ImageSource src)
                {
                    if (src != null)
                    {
                        var image = new Image()
                        {
                            Source = src,
                            Stretch = Stretch.None,
                            Margin = new Thickness(0, 0, getCalloutPadding().Left, 0),
                            VerticalAlignment = VerticalAlignment.Center
                        };

                        // Set a maximum width and height for the icon
                        if (style.Icon.Width > 40 || style.Icon.Height > 40)
                        {
                            image.MaxWidth = 40;
                            image.MaxHeight = 40;
                            image.Stretch = Stretch.Uniform;
                        }

                        // The image spans both text rows in the default column 0.
                        SetRowSpan(image, 2);

                        Children.Add(image);
                    }
                }

                // Convert the RuntimeImage to an ImageSource
                var iconImage = style.Icon;
                if (iconImage != null)
                {
                    // Conversion is asynchronous. The image is added later on the constructing
                    // context, and only on success, so a failed conversion adds nothing.
                    _ = iconImage.ToImageSourceAsync()
                                .ContinueWith(
                                    (t) => addImage(t.Result),
                                    CancellationToken.None,
                                    TaskContinuationOptions.OnlyOnRanToCompletion,
                                    TaskScheduler.FromCurrentSynchronizationContext());
                }

            }

            if (style.ButtonImage != null)
            {
                void addButton(ImageSource src)
                {
                    if (src != null)
                    {
                        var button = new Button()
                        {
                            BorderThickness = new Thickness(0),
                            Background = new SolidColorBrush(Colors.Transparent),
                            Margin = new Thickness(getCalloutPadding().Right, 0, 0, 0),
                            VerticalAlignment = VerticalAlignment.Center,
                            Padding = new Thickness(0)
                        };

                        var image = new Image()
                        {
                            Source = src,
                            Stretch = Stretch.None,
                        };

                        // Set a maximum width and height for the button image
                        if (style.ButtonImage.Width > 40 || style.ButtonImage.Height > 40)
                        {
                            image.MaxWidth = 40;
                            image.MaxHeight = 40;
                            image.Stretch = Stretch.Uniform;
                        }

                        SetRowSpan(button, 2);
                        SetColumn(button, 2);

                        button.Content = image;

                        Children.Add(button);

                        if (style.OnButtonClick is { } onButtonClick)
                        {
                            // style.Tag is read when the button is clicked, not when the handler
                            // is attached.
                            button.Click += (s, e) => onButtonClick(style.Tag);
                        }
                    }
                }

                if (style.ButtonImage is { } buttonImage)
                {
                    _ = buttonImage.ToImageSourceAsync()
                                   .ContinueWith(
                                       (t) => addButton(t.Result),
                                       CancellationToken.None,
                                       TaskContinuationOptions.OnlyOnRanToCompletion,
                                       TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
        }

        /// <summary>
        /// Sets the Main text field
        /// </summary>
        /// <since>100.8.0</since>
        public void SetText(string text)
        {
            _text.Text = text ?? string.Empty;
            _text.Visibility = string.IsNullOrWhiteSpace(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Sets the Detailed text field
        /// </summary>
        /// <since>100.8.0</since>
        public void SetDetailsText(string text)
        {
            _detailText.Text = text ?? string.Empty;
            _detailText.Visibility = string.IsNullOrWhiteSpace(text) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
