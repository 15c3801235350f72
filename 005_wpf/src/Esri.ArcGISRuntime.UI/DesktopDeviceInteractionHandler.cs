/*
 * Translates WPF mouse, touch manipulation, stylus gesture, wheel and keyboard events from one
 * registered element into the base handler's pointer, tap, hold, key and manipulation calls.
 * UpdateEventElement must run first, since every subscription hangs on the element it stores. A
 * mouse press captures the mouse and starts a possible tap. Movement beyond a time-dependent
 * distance turns the press into a drag, whose deltas are reported and also queued in a
 * FlickCalculationHandler. A fast left-button release then starts a simulated flick loop, which
 * later input stops through the shared cancellation source. Flags for an active mouse button and
 * an active manipulation keep the two input paths from driving the view together.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Esri.ArcGISRuntime.UI.Controls;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;

namespace Esri.ArcGISRuntime.UI
{
    /// <summary>
    /// A class for handling the POINTER events for desktop platforms.
    /// </summary>
    internal class DesktopDeviceInteractionHandler : UserInteractionHandler
    {
        /// <summary>
        /// The element whose events are subscribed. It is null until UpdateEventElement receives
        /// one, and every focus and capture call uses it with ?. so those calls do nothing without
        /// it.
        /// </summary>
        private FrameworkElement _eventElement;
        private Point _lastTouchTapPosition;
        private int _lastTouchTapEventTime = int.MinValue;
        /// <summary>
        /// True from an accepted mouse press until the same button is released or capture is lost.
        /// While it is set, touch manipulations are not activated and further presses are ignored.
        /// </summary>
        private bool _isActiveMouseButtonDown;
        /// <summary>
        /// Set only by ManipulationStarted when no mouse button is active. ManipulationDelta and
        /// ManipulationCompleted ignore events while it is false.
        /// </summary>
        private bool _isActiveManipulation;
        /// <summary>
        /// Press point in Element coordinates. It is the drag origin, the reported tap location and
        /// the reference point for the fuzzy tap distance.
        /// </summary>
        private Point _originPosition;
        private Point _lastMousePosition;
        /// <summary>
        /// Only left presses set this. Fuzzy-threshold moves, manipulation deltas, stylus taps,
        /// double clicks, releases and capture loss clear it.
        /// </summary>
        private bool _isTapInProgress;

        /// <summary>
        /// Button of the active press. MouseUp ignores releases of any other button.
        /// </summary>
        private MouseButton _mouseButton;

        private FlickCalculationHandler _flickHandler = new FlickCalculationHandler();
        /// <summary>
        /// -1 means the system value has not been read yet; see DoubleClickTime.
        /// </summary>
        private int _doubleClickTime = -1;
        private DateTime _leftMouseButtonDownTime = DateTime.MinValue;
        /// <summary>
        /// Non-null only while a simulated flick loop may be running. CancelFlick cancels it and
        /// clears the field.
        /// </summary>
        private CancellationTokenSource _flickLoopCancellation;

        /// <summary>
        /// Windows API that returns the system double-click interval in milliseconds. It is
        /// compared against stylus tap timestamp differences.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetDoubleClickTime", CharSet = System.Runtime.InteropServices.CharSet.Auto, ExactSpelling = true)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        private static extern int GetDoubleClickTime();

        #region Constructor

        public DesktopDeviceInteractionHandler(GeoView element)
            : base(element)
        {
        }

        /// <summary>
        /// Registers user input handling for the given FrameworkElement.
        /// </summary>
        /// <param name="element">The FrameworkElement instance.</param>
        public void UpdateEventElement(FrameworkElement element)
        {
            // Detaching from the previous element first means only one element feeds this handler
            // at a time, so switching elements cannot deliver events twice. Removing with fresh
            // delegate instances works because delegates compare equal by target and method.
            if (_eventElement != null)
            {
                _eventElement.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(HandleDoubleClick));
                _eventElement.RemoveHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(HandleDoubleClick));
                _eventElement.MouseDown -= MouseDown;
                _eventElement.MouseUp -= MouseUp;
                _eventElement.MouseMove -= MouseMove;
                _eventElement.MouseLeave -= MouseLeave;
                _eventElement.MouseWheel -= MouseWheel;
                _eventElement.LostMouseCapture -= LostMouseCapture;

                _eventElement.ManipulationStarted -= ManipulationStarted;
                _eventElement.ManipulationDelta -= ManipulationDelta;
                _eventElement.ManipulationCompleted -= ManipulationCompleted;

                _eventElement.PreviewKeyDown -= KeyDown;
                _eventElement.PreviewKeyUp -= KeyUp;

                _eventElement.StylusSystemGesture -= StylusSystemGesture;
                _eventElement.StylusOutOfRange -= StylusOutOfRange;
                _eventElement.ManipulationInertiaStarting -= ManipulationInertiaStarting;
                _eventElement.ManipulationStarting -= ManipulationStarting;

                _eventElement = null;
            }

            if (element != null)
            {
                // Registered with handledEventsToo so that double clicks are seen even when
                // another handler already marked the press as handled.
                element.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(HandleDoubleClick), handledEventsToo: true);
                element.AddHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(HandleDoubleClick), handledEventsToo: true);
                element.MouseDown += MouseDown;
                element.MouseUp += MouseUp;
                element.MouseMove += MouseMove;
                element.MouseLeave += MouseLeave;
                element.MouseWheel += MouseWheel;
                element.LostMouseCapture += LostMouseCapture;

                element.ManipulationStarted += ManipulationStarted;
                element.ManipulationDelta += ManipulationDelta;
                element.ManipulationCompleted += ManipulationCompleted;

                // Preview events reach this handler before the element's children, so keys are
                // routed here first.
                element.PreviewKeyDown += KeyDown;
                element.PreviewKeyUp += KeyUp;

                element.StylusSystemGesture += StylusSystemGesture;
                element.StylusOutOfRange += StylusOutOfRange;
                element.ManipulationInertiaStarting += ManipulationInertiaStarting;
                // Manipulation events are only raised for touch devices, unless OverridesTouchEvents is true
                // https://msdn.microsoft.com/en-us/library/system.windows.uielement.manipulationstarted(v=vs.110).aspx
                element.ManipulationStarting += ManipulationStarting;

                // Key events need focus to reach the element. Turning off Ctrl+Tab and arrow-key
                // navigation stops those keys from moving focus away, so they arrive at KeyDown.
                element.Focusable = true;
                KeyboardNavigation.SetControlTabNavigation(element, KeyboardNavigationMode.None);
                KeyboardNavigation.SetDirectionalNavigation(element, KeyboardNavigationMode.None);

                _eventElement = element;
            }
        }

        private void ManipulationInertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
        {
            // Deceleration applied to touch inertia, in device-independent units per square
            // millisecond as WPF defines this property.
            e.TranslationBehavior.DesiredDeceleration = 0.00384;
        }

        private void ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Manipulation events are marked as handled.
            e.Handled = true;
        }

        public override bool IsKeyPressed(string keyName)
        {
            if (keyName == UserInteractionHandler.AddKeyName)
            {
                // The add and subtract names match both the main keyboard keys and the numeric
                // keypad keys. Any other name is parsed case-sensitively as a WPF Key, and an
                // unparsable name gives false.
                return Keyboard.IsKeyDown(Key.OemPlus) || Keyboard.IsKeyDown(Key.Add);
            }
            else if (keyName == UserInteractionHandler.SubtractKeyName)
            {
                return Keyboard.IsKeyDown(Key.OemMinus) || Keyboard.IsKeyDown(Key.Subtract);
            }
            else if (Enum.TryParse(keyName, out Key key))
            {
                return Keyboard.IsKeyDown(key);
            }
            return false;
        }

        public override bool IsModifierKeyPressed(string modifierKeyName)
        {
            // The name is parsed as ModifierKeys flags. A comma-separated list such as "Control,
            // Shift" is therefore true when any one of those modifiers is down.
            return Enum.TryParse(modifierKeyName, out ModifierKeys modifierKeys) && (Keyboard.Modifiers & modifierKeys) > 0;
        }

        public override bool SimulatesFlick => true;

        #endregion Constructor

        #region Event handling

        private void ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // New touch input stops a running simulated flick. A manipulation that starts during a
            // mouse drag is not activated, so its later deltas and completion are ignored.
            CancelFlick();

            if (!_isActiveMouseButtonDown)
            {
                _isActiveManipulation = true;
                _eventElement?.Focus();

                e.Handled = OnPointerDown();
            }
        }

        private void ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            CancelFlick();
            _isTapInProgress = false;
            if (!_isActiveManipulation)
            {
                // Don't handle a manipulation if it was not started.
                return;
            }
            // PointerCount tells the base handler how many contacts drive this delta.
            DeviceIndependentPointingDevice pointingDevice = new DeviceIndependentPointingDevice(e.Device, null)
            {
                PointerCount = e.Manipulators.Count()
            };
            // The manipulation origin arrives in container coordinates and is mapped into
            // Element's space, so positions line up with mouse events.
            Point origin = ((Visual)e.ManipulationContainer).TransformToVisual(Element).Transform(e.ManipulationOrigin);
            // Subtracting the cumulative translation gives the point where the gesture began.
            // Scale is the mean of the x and y factors; for example, 1.1 and 1.3 give 1.2.
            OnManipulationDelta(origin - e.CumulativeManipulation.Translation,
                origin,
                e.DeltaManipulation.Translation.X,
                e.DeltaManipulation.Translation.Y,
                (e.DeltaManipulation.Scale.X + e.DeltaManipulation.Scale.Y) * 0.5,
                e.DeltaManipulation.Rotation,
                e.IsInertial,
                pointingDevice);
        }

        private void ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (_isActiveManipulation)
            {
                // The complete location of the manipulation
                Point position = e.Manipulators?.FirstOrDefault()?.GetPosition(e.ManipulationContainer) ?? e.ManipulationOrigin;

                OnInteractionCompleted(position, new DeviceIndependentPointingDevice(e.Device, null));
            }

            // Cleared even for manipulations that were never activated.
            _isActiveManipulation = false;
        }

        private void StylusSystemGesture(object sender, StylusSystemGestureEventArgs e)
        {
            CancelFlick();
            bool isHandled = false;
            if (e.SystemGesture == SystemGesture.TwoFingerTap)
            {
                isHandled = OnTwoFingerTap(e.GetPosition(Element));
            }
            else if (e.SystemGesture == SystemGesture.Tap)
            {
                Point loc = e.GetPosition(Element);

                // Check for a double tap
                int now = e.Timestamp;
                int elapsed = now - _lastTouchTapEventTime;
                // A squared distance below 100 means the tap is within 10 units of the previous
                // one. For example, taps at (0,0) and (6,7) give 85, which counts as a double tap
                // when the interval is also short enough.
                double squaredDistanceMoved = Math.Pow(loc.X - _lastTouchTapPosition.X, 2) + Math.Pow(loc.Y - _lastTouchTapPosition.Y, 2);
                // Every tap becomes the reference for the next one, including a tap reported as a
                // double tap.
                _lastTouchTapEventTime = now;
                _lastTouchTapPosition = loc;

                if (elapsed < DoubleClickTime
                    && squaredDistanceMoved < 100)
                {
                    isHandled = OnDoubleTapped(loc, new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
                }
                else
                {
                    isHandled = OnTapped(e.GetPosition(Element), new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
                }

                _isTapInProgress = false;
            }
            else if (e.SystemGesture == SystemGesture.HoldEnter)
            {
                isHandled = OnHoldBegin(e.GetPosition(Element), new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
            }
            else if (e.SystemGesture == SystemGesture.HoldLeave)
            {
                isHandled = OnHoldEnd(e.GetPosition(Element), new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
            }
            // Focus is taken only when the base handler reports the gesture as handled.
            if (isHandled)
            {
                e.Handled = isHandled;
                _eventElement?.Focus();
            }
        }

        private int DoubleClickTime
        {
            get
            {
                // The value is read on first use and cached, so later changes to the system
                // setting are not picked up.
                if (_doubleClickTime < 0)
                {
                    _doubleClickTime = GetDoubleClickTime();
                }
                return _doubleClickTime;
            }
        }

        private void KeyUp(object sender, KeyEventArgs e)
        {
            // Only the main keyboard plus and minus keys are renamed; keypad keys pass through
            // under their Key enum name. Unlike KeyDown, a key release does not cancel a flick.
            if (e.Key == Key.OemPlus)
            {
                e.Handled = OnKeyUp(UserInteractionHandler.AddKeyName);
            }
            else if (e.Key == Key.OemMinus)
            {
                e.Handled = OnKeyUp(UserInteractionHandler.SubtractKeyName);
            }
            else
            {
                e.Handled = OnKeyUp(e.Key.ToString());
            }
        }

        private void KeyDown(object sender, KeyEventArgs e)
        {
            CancelFlick();
            if (e.Key == Key.OemPlus)
            {
                e.Handled = OnKeyDown(UserInteractionHandler.AddKeyName, e.IsRepeat);
            }
            else if (e.Key == Key.OemMinus)
            {
                e.Handled = OnKeyDown(UserInteractionHandler.SubtractKeyName, e.IsRepeat);
            }
            else
            {
                e.Handled = OnKeyDown(e.Key.ToString(), e.IsRepeat);
            }
        }

        private DeviceIndependentPointingDevice.Button ToButton(MouseButton mouseButton)
        {
            switch (mouseButton)
            {
                case MouseButton.Left:
                    return DeviceIndependentPointingDevice.Button.Left;
                case MouseButton.Middle:
                    return DeviceIndependentPointingDevice.Button.Middle;
                case MouseButton.Right:
                    return DeviceIndependentPointingDevice.Button.Right;
                default:
                    // XButton1, XButton2 and any other button map to None.
                    return DeviceIndependentPointingDevice.Button.None;
            }
        }

        private void MouseDown(object sender, MouseButtonEventArgs e)
        {

            // A new press discards the samples of the previous drag, so flick speed comes only
            // from this press.
            _flickHandler.Reset();
            CancelFlick();
            // The base handler sees every press first. If it handles the press, or a button or
            // manipulation is already active, no drag or tap tracking starts.
            e.Handled = OnPointerDown();
            if (e.Handled || _isActiveMouseButtonDown || _isActiveManipulation)
            {
                // Only one mouse button can be active at a time
                return;
            }
            _eventElement?.Focus();

            _mouseButton = e.ChangedButton;
            _originPosition = e.GetPosition(Element);
            _lastMousePosition = _originPosition;
            _isActiveMouseButtonDown = true;

            if (_mouseButton == MouseButton.Left)
            {
                // Only the left button can become a tap. The press time feeds both the fuzzy
                // threshold and the 500 ms tap limit in MouseUp.
                _leftMouseButtonDownTime = DateTime.Now;
                _isTapInProgress = true;
            }

            // Capture keeps move and up events arriving here even when the pointer leaves the
            // element during a drag.
            _eventElement?.CaptureMouse();
        }

        private void MouseMove(object sender, MouseEventArgs e)
        {
            if (_isActiveMouseButtonDown)
            {
                // Handle a mouse drag

                Point currentPointOnScreen = e.GetPosition(Element);

                // While a tap is in progress, moves inside the threshold are swallowed. Once the
                // threshold is crossed, the tap ends for good and this move and later ones report
                // deltas. Non-left presses never set the tap flag, so they drag from the first
                // move.
                if (IsBeyondFuzzyTapThreshold(_originPosition.X - currentPointOnScreen.X, _originPosition.Y - currentPointOnScreen.Y, DateTime.Now - _leftMouseButtonDownTime))
                {
                    _isTapInProgress = false;
                }

                if (!_isTapInProgress)
                {
                    DeviceIndependentPointingDevice pointingDevice = new DeviceIndependentPointingDevice(e.Device, e.StylusDevice);
                    double deltaX = currentPointOnScreen.X - _lastMousePosition.X;
                    // In right-to-left flow the horizontal delta is mirrored, both for the flick
                    // samples and for the reported delta.
                    if (Element.FlowDirection == FlowDirection.RightToLeft)
                    {
                        deltaX = -deltaX;
                    }
                    _flickHandler.Enqueue(e.Timestamp, deltaX, currentPointOnScreen.Y - _lastMousePosition.Y);
                    pointingDevice.PointingDeviceButton = ToButton(_mouseButton);
                    // The origin stays at the press point while the delta is measured from the
                    // previous move. Scale 1 and rotation 0 make this a pure pan, and false marks
                    // it as not inertial.
                    e.Handled = OnManipulationDelta(_originPosition, currentPointOnScreen, deltaX, currentPointOnScreen.Y - _lastMousePosition.Y, 1.0, 0.0, false, pointingDevice);
                    _lastMousePosition = currentPointOnScreen;
                }
            }
            else if (e.LeftButton == MouseButtonState.Released && e.MiddleButton == MouseButtonState.Released && e.RightButton == MouseButtonState.Released)
            {
                // Just moving mouse
                OnMouseMove(e.GetPosition(Element), new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
            }

        }

        private void MouseLeave(object sender, MouseEventArgs e)
        {
            // Indicate that the pointer/mouse has left the visual.
            OnMouseLeave(e.GetPosition(Element), new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
        }

        private void StylusOutOfRange(object sender, StylusEventArgs e)
        {
            // Indicate that the stylus has left the visual.
            OnMouseLeave(e.GetPosition(Element), new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
        }

        /// <summary>
        /// The allowed squared distance is 500 divided by the elapsed milliseconds (integer
        /// division), times 9, clamped to 9..900. At 100 ms that is 5 * 9 = 45, so about 6.7 units
        /// of movement end the tap; at 10 ms it is 450. From 501 ms on, the quotient is 0 and the
        /// clamp gives 9, about 3 units. Moves with a squared distance of 9 or less never cross the
        /// threshold.
        /// </summary>
        private bool IsBeyondFuzzyTapThreshold(double dx, double dy, TimeSpan time)
        {
            // Determine if this pointer move goes beyond the fuzzy tap threshold.
            double squaredDistanceMoved = Math.Pow(dx, 2) + Math.Pow(dy, 2);
            int minFingerShiftForGesture = 9;
            int maxFingerShiftForGesture = 30 * 30;
            int thresholdSquared = minFingerShiftForGesture;  // Start by assuming a minimum

            if ((int)time.TotalMilliseconds != 0
                && squaredDistanceMoved > minFingerShiftForGesture)
            {
                int timeToGoFarFar = 500;
                thresholdSquared = timeToGoFarFar / (int)time.TotalMilliseconds * minFingerShiftForGesture;
                thresholdSquared = Math.Min(Math.Max(thresholdSquared, minFingerShiftForGesture), maxFingerShiftForGesture);
            }

            return squaredDistanceMoved > thresholdSquared;
        }

        private void MouseUp(object sender, MouseButtonEventArgs e)
        {
            CancelFlick();

            // Evaluated before the button check. A tap needs a left press that never crossed the
            // fuzzy threshold and a release less than 500 ms after the press.
            bool isTap = _isTapInProgress
                && (DateTime.Now - _leftMouseButtonDownTime).TotalMilliseconds < 500;

            // A release of a different button, or a release after capture was lost, is ignored.
            if (!_isActiveMouseButtonDown || _mouseButton != e.ChangedButton)
            {
                return;
            }

            _isActiveMouseButtonDown = false;
            _isTapInProgress = false;
            _eventElement?.ReleaseMouseCapture();

            DeviceIndependentPointingDevice pointingDevice = new DeviceIndependentPointingDevice(e.Device, e.StylusDevice);
            pointingDevice.PointingDeviceButton = ToButton(_mouseButton);
            if (isTap)
            {
                // A tap is reported at the press point, and the interaction then completes at the
                // release point.
                OnTapped(_originPosition, pointingDevice);
                OnInteractionCompleted(e.GetPosition(Element), pointingDevice);
            }
            else if (_mouseButton == MouseButton.Left)
            {
                // stylus averages way more points than mouse per second
                int maxFlickGestureAge = (e.StylusDevice != null) ? 250 : 100; // In milliseconds
                // Speed is in units per millisecond, based on the event timestamps. A component
                // above 0.5, for example 0.6 on x, starts a simulated flick instead of completing
                // at once.
                System.Windows.Point flickSpeed = _flickHandler.GetFlickSpeed(e.Timestamp, maxFlickGestureAge);
                if (Math.Abs(flickSpeed.X) > 0.5 || Math.Abs(flickSpeed.Y) > 0.5)
                {
                    SimulateFlick(e, flickSpeed);
                }
                else
                {
                    OnInteractionCompleted(e.GetPosition(Element), pointingDevice);
                }
            }
            else
            {
                // Middle-button and right-button drags end without a flick.
                OnInteractionCompleted(e.GetPosition(Element), pointingDevice);
            }
        }

        /// <summary>
        /// Each step starts at 20 times the flick speed and shrinks by 5% after each delay of about
        /// 16 ms. The loop ends when both components reach 0.5 or less, when OnManipulationDelta
        /// returns false, or when the token is cancelled. A speed of 1 gives a first step of 20 and
        /// about 72 steps, roughly 1.2 s. OnInteractionCompleted runs in every case, including
        /// after cancellation.
        /// </summary>
        private async void SimulateFlick(MouseButtonEventArgs e, Point flickSpeed)
        {
            // calculate async flick
            _flickLoopCancellation = new CancellationTokenSource();
            // The token is copied locally, so the loop still sees the cancellation after
            // CancelFlick clears the field.
            var token = _flickLoopCancellation.Token;
            double x = flickSpeed.X * 20;
            double y = flickSpeed.Y * 20;
            DeviceIndependentPointingDevice device = new DeviceIndependentPointingDevice(e.Device, e.StylusDevice);
            Point origin = e.GetPosition(Element);
            Point newPos = origin;
            // Each call reports the current step's delta together with the position reached by all
            // earlier steps. The first call therefore reports the release point itself.
            while (!token.IsCancellationRequested && (Math.Abs(x) > .5 || Math.Abs(y) > .5)
                && OnManipulationDelta(origin, newPos, x, y, 1.0, 0.0, true, device))
            {
                newPos = new Point(newPos.X + x, newPos.Y + y);
                x *= 0.95;
                y *= 0.95;
                await Task.Delay(16); // 60 Frames per Second
            }
            OnInteractionCompleted(newPos, device);
        }

        public override void CancelFlick()
        {
            // Base cancellation runs first and then the local loop is stopped. Clearing the field
            // makes repeated calls do nothing here.
            base.CancelFlick();
            if (_flickLoopCancellation != null)
            {
                _flickLoopCancellation.Cancel();
                _flickLoopCancellation = null;
            }
        }

        /// <summary>
        /// Handles the LostMouseCapture event for the canvas.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance
        /// containing the event data.</param>
        private void LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Losing capture ends any mouse press without a tap or flick. Completion is reported
            // only for an active touch manipulation.
            _isActiveMouseButtonDown = false;
            _isTapInProgress = false;
            _eventElement?.ReleaseMouseCapture();

            if (_isActiveManipulation)
            {
                OnInteractionCompleted(e.GetPosition(Element), new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
            }
        }

        /// <summary>
        /// Handles the mouse button double click event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs" /> instance
        /// containing the event data.</param>
        private void MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            CancelFlick();
            _isTapInProgress = false;
            DeviceIndependentPointingDevice pointingDevice = new DeviceIndependentPointingDevice(e.Device, e.StylusDevice);
            // Uses the button of the most recent accepted press, not e.ChangedButton.
            pointingDevice.PointingDeviceButton = ToButton(_mouseButton);
            e.Handled = OnDoubleTapped(e.GetPosition(Element), pointingDevice);
        }

        private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A ClickCount of 2 identifies the second press of a double click.
            if (e.ClickCount == 2 && sender is UIElement)
            {
                // The copy is handled instead of the original, so a false result never clears a
                // Handled flag another handler already set. Only a true result is copied back.
                MouseButtonEventArgs argsToHandle = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton, e.StylusDevice)
                {
                    RoutedEvent = e.RoutedEvent,
                    Source = e.Source,
                };
                MouseDoubleClick(sender, argsToHandle);
                if (argsToHandle.Handled)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Handles the wheel mouse events.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseWheelEventArgs"/> instance containing the event data.</param>
        private void MouseWheel(object sender, MouseWheelEventArgs e)
        {
            CancelFlick();
            // A single notch is 120 units.
            e.Handled = OnPointerWheel(e.GetPosition(Element), e.Delta / 120.0, new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
            _eventElement?.Focus();
        }

        #endregion Event handling
    }
}
