using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Esri.ArcGISRuntime.UI.Controls;

namespace Esri.ArcGISRuntime.UI
{
    /// <summary>
    /// Handles raw input from the user, and passes GeoView-independent object model events back to the GeoView.
    /// </summary>
    internal abstract class UserInteractionHandler
    {
        /// <summary>
        /// Represents the name of the key corresponding to the Add key.
        /// </summary>
        internal const string AddKeyName = "Add";
        /// <summary>
        /// Represents the name of the key corresponding to subtract.
        /// </summary>
        internal const string SubtractKeyName = "Subtract";
        /// <summary>
        /// Represents the name of the key corresponding to the left arrow key.
        /// </summary>
        internal const string LeftKeyName = "Left";
        /// <summary>
        /// Represents the name of the key corresponding to the right arrow key.
        /// </summary>
        internal const string RightKeyName = "Right";
        /// <summary>
        /// Represents the name of the key corresponding to the up arrow key.
        /// </summary>
        internal const string UpKeyName = "Up";
        /// <summary>
        /// Represents the name of the key corresponding to the down arrow key.
        /// </summary>
        internal const string DownKeyName = "Down";
        /// <summary>
        /// Represents the name of the key corresponding to the control key.
        /// </summary>
        internal const string ControlKeyName = "Control";
        /// <summary>
        /// Represents the name of the key corresponding to the alt key.
        /// </summary>
        internal const string AltKeyName = "Alt";
        /// <summary>
        /// Represents the name of the key corresponding to the shift key.
        /// </summary>
        internal const string ShiftKeyName = "Shift";

        private GeoView _element;
        /// <summary>
        /// Keys whose key-down the GeoView asked to continue on later frames, kept free of
        /// duplicates. The last entry is the one whose repeats are sent.
        /// </summary>
        private List<string> repeatKeys = new List<string>();
        /// <summary>
        /// True while this handler is subscribed to the rendering event, so it is never added twice
        /// and never removed without being added.
        /// </summary>
        private bool isListening;
        /// <summary>
        /// Before the first rendered frame both times are zero. While the initial delay runs, the
        /// previous-frame time is stored negated: a negative value means no repeat has been sent
        /// yet, and its magnitude is the last frame time seen.
        /// </summary>
        private TimeSpan repeatKeyStartFrameTime;
        private TimeSpan repeatKeyPreviousFrameTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInteractionHandler"/> class.
        /// </summary>
        /// <param name="element">GeoView element to interact with.</param>
        protected UserInteractionHandler(GeoView element)
        {
            _element = element;
        }

        /// <summary>
        /// Gets the GeoView element interacted with.
        /// </summary>
        protected GeoView Element => _element;

        /// <summary>
        /// Calls <see cref="GeoView.OnGeoViewTapped(System.Windows.Point, DeviceIndependentPointingDevice)"/>.
        /// </summary>
        /// <param name="screenLocation">Point of interaction.</param>
        /// <param name="device">The input device used.</param>
        /// <returns>Indication of whether the event was responded to.</returns>
        protected bool OnTapped(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            return Element.OnGeoViewTapped(screenLocation, device);
        }

        /// <summary>
        /// Calls <see cref="GeoView.OnGeoViewDoubleTapped(Point, DeviceIndependentPointingDevice)"/>.
        /// </summary>
        /// <param name="screenLocation">Point of interaction.</param>
        /// <param name="device">The input device used.</param>
        /// <returns>Indication of whether the event was responded to.</returns>
        protected bool OnDoubleTapped(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            return Element.OnGeoViewDoubleTapped(screenLocation, device);
        }

        /// <summary>
        /// Calls <see cref="GeoView.OnGeoViewTwoFingerTap(Point)"/>.
        /// </summary>
        /// <param name="screenLocation">Point of interaction.</param>
        /// <returns>Indication of whether the event was responded to.</returns>
        protected bool OnTwoFingerTap(Point screenLocation)
        {
            return Element.OnGeoViewTwoFingerTap(screenLocation);
        }

        /// <summary>
        /// Calls <see cref="GeoView.OnGeoViewDoubleTapSlideStart(Point)"/>.
        /// </summary>
        /// <param name="screenLocation">Point of interaction.</param>
        /// <returns>Indication of whether the event was responded to.</returns>
        protected bool OnDoubleTapSlideStart(Point screenLocation)
        {
            return Element.OnGeoViewDoubleTapSlideStart(screenLocation);
        }

        /// <summary>
        /// Calls <see cref="GeoView.OnGeoViewDoubleTapSlideDrag(Point, double, double)"/>.
        /// </summary>
        /// <param name="screenLocation">Point of interaction.</param>
        /// <param name="translateX">Pixel translation change in the X axis.</param>
        /// <param name="translateY">Pixel translation change in the Y axis.</param>
        /// <returns>Indication of whether the event was responded to.</returns>
        protected bool OnDoubleTapSlideDrag(Point screenLocation, double translateX, double translateY)
        {
            return Element.OnGeoViewDoubleTapSlideDrag(screenLocation, translateX, translateY);
        }

        /// <summary>
        /// Calls <see cref="GeoView.OnGeoViewDoubleTapSlideEnd(Point, double, double)"/>.
        /// </summary>
        /// <param name="screenLocation">Point of interaction.</param>
        /// <param name="translateX">Pixel translation change in the X axis.</param>
        /// <param name="translateY">Pixel translation change in the Y axis.</param>
        protected void OnDoubleTapSlideEnd(Point screenLocation, double translateX, double translateY)
        {
            Element.OnGeoViewDoubleTapSlideEnd(screenLocation, translateX, translateY);
        }

        /// <summary>
        /// Calls <see cref="GeoView.OnGeoViewPointerDown"/>.
        /// </summary>
        /// <returns>Indication of whether the event was responded to.</returns>
        protected bool OnPointerDown()
        {
            return Element.OnGeoViewPointerDown();
        }

        /// <summary>
        /// Calls <see cref="GeoView.OnGeoViewPointerWheel(Point, double, DeviceIndependentPointingDevice)"/>.
        /// </summary>
        /// <param name="screenLocation">Point of interaction.</param>
        /// <param name="rollAmount">Pointer roll amount.</param>
        /// <param name="device">The input device used.</param>
        /// <returns>Indication of whether the event was responded to.</returns>
        protected bool OnPointerWheel(Point screenLocation, double rollAmount, DeviceIndependentPointingDevice device)
        {
            return Element.OnGeoViewPointerWheel(screenLocation, rollAmount, device);
        }

        /// <summary>
        /// Calls <see cref="GeoView.OnGeoViewManipulationDelta(System.Windows.Point, System.Windows.Point, double, double, double, double, bool, DeviceIndependentPointingDevice)"/>.
        /// </summary>
        /// <param name="origin">Initial point of interaction.</param>
        /// <param name="screenLocation">Current point of interaction.</param>
        /// <param name="translateX">Translation in the X direction, in pixels.</param>
        /// <param name="translateY">Translation in the Y direction, in pixels.</param>
        /// <param name="scale">Scale.</param>
        /// <param name="rotation">Rotation, in degrees.</param>
        /// <param name="isFlick">Indication of whether the manipulation came from a flick.</param>
        /// <param name="device">The input device used.</param>
        /// <returns>Indication of whether the event was responded to.</returns>
        protected bool OnManipulationDelta(Point origin, Point screenLocation, double translateX, double translateY, double scale, double rotation, bool isFlick, DeviceIndependentPointingDevice device)
        {
            return Element.OnGeoViewManipulationDelta(origin, screenLocation, translateX, translateY, scale, rotation, isFlick, device);
        }

        /// <summary>
        /// Calls <see cref="GeoView.OnGeoViewManipulationComplete(Point, DeviceIndependentPointingDevice)"/>.
        /// </summary>
        /// <param name="screenLocation">Last point of interaction.</param>
        /// <param name="device">The input device used.</param>
        protected void OnInteractionCompleted(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            Element.OnGeoViewManipulationComplete(screenLocation, device);
        }

        /// <summary>
        /// Calls <see cref="GeoView.OnGeoViewMouseMove(Point, DeviceIndependentPointingDevice)"/>.
        /// </summary>
        /// <param name="screenLocation">Point of interaction.</param>
        /// <param name="device">The input device being used.</param>
        protected void OnMouseMove(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            Element.OnGeoViewMouseMove(screenLocation, device);
        }

        /// <summary>
        /// Calls <see cref="GeoView.OnGeoViewMouseLeave(Point, DeviceIndependentPointingDevice)"/>.
        /// </summary>
        /// <param name="screenLocation">Point of interaction.</param>
        /// <param name="device">The device used for this interaction.</param>
        protected void OnMouseLeave(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            Element.OnGeoViewMouseLeave(screenLocation, device);
        }

        /// <summary>
        /// Calls <see cref="GeoView.OnGeoViewKeyDown(string, bool, TimeSpan, TimeSpan, out bool)"/>.
        /// </summary>
        /// <param name="keyName">The name of the key that was pressed. Use one of the <c>*KeyName</c> constants.</param>
        /// <param name="isRepeat">Whether the key down event is a repeat.</param>
        /// <returns>Indication of whether the event was responded to.</returns>
        protected bool OnKeyDown(string keyName, bool isRepeat)
        {
            bool handled;
            // Once a key is looping, repeat key-downs for it are swallowed and reported as
            // handled, because the render loop sends the repeats at frame rate instead.
            if (!repeatKeys.Contains(keyName))
            {
                // The first press is forwarded with zero elapsed and zero frame times. Only a
                // GeoView reply asking to continue starts the loop.
                handled = Element.OnGeoViewKeyDown(keyName, isRepeat, TimeSpan.Zero, TimeSpan.Zero, out bool continuesOnNextFrame);
                if (continuesOnNextFrame)
                    StartKeyLoop(keyName);
            }
            else
                handled = true;

            return handled;
        }

        /// <summary>
        /// Calls <see cref="GeoView.OnGeoViewKeyUp(string)"/>.
        /// </summary>
        /// <param name="keyName">The name of the key that was pressed. Use one of the <c>*KeyName</c> constants.</param>
        /// <returns>Indication of whether the event was responded to.</returns>
        protected bool OnKeyUp(string keyName)
        {
            // Removing a key that is not looping changes nothing. The loop stops only when the
            // last looping key is released, and the key-up is always forwarded.
            if (repeatKeys.Remove(keyName) && repeatKeys.Count == 0)
                EndKeyLoop();
            return Element.OnGeoViewKeyUp(keyName);
        }

        private void StartKeyLoop(string keyName)
        {
            // A key is added at most once, so one key-up is enough to remove it.
            if (!repeatKeys.Contains(keyName))
                repeatKeys.Add(keyName);
            if (!isListening)
            {
                isListening = true;
                // A zero start time tells the first rendered frame to begin the initial delay.
                repeatKeyStartFrameTime = TimeSpan.Zero;
                repeatKeyPreviousFrameTime = TimeSpan.Zero;
                // The rendering event is static, so this handler stays subscribed, and runs on
                // every frame, until the loop ends.
                System.Windows.Media.CompositionTarget.Rendering += CompositionTarget_Rendering;
            }
        }

        private void EndKeyLoop()
        {
            if (isListening)
            {
                // Every key is dropped, not just one. Later key-downs for those keys then go
                // through the first-press path again.
                repeatKeys.Clear();
                System.Windows.Media.CompositionTarget.Rendering -= CompositionTarget_Rendering;
                isListening = false;
            }
        }

        private void CompositionTarget_Rendering(object sender, object e)
        {
            // This event passes its arguments as a plain object, and this cast relies on them
            // being rendering arguments that carry the frame time.
            RenderingEventArgs args = (RenderingEventArgs)e;
            KeyLoop(args.RenderingTime);
        }

        private void KeyLoop(TimeSpan timestamp)
        {
            // Each frame checks the live key state, so a key released without a key-up still ends
            // the loop.
            if (repeatKeys.Any(key => IsKeyPressed(key)))
            {
                // On the first frame the start time is recorded and the delay begins. No repeat is
                // sent yet.
                if (repeatKeyStartFrameTime.Ticks == 0)
                {
                    repeatKeyStartFrameTime = timestamp;
                    repeatKeyPreviousFrameTime = -timestamp;
                }
                else
                {
                    // For the first 100 ms after the start frame, only the latest frame time is
                    // recorded. For example, with a start at 1000 ms and frames at 1050 and 1083,
                    // the previous time becomes -1050 and then -1083.
                    if ((repeatKeyPreviousFrameTime.Ticks <= 0) && ((timestamp - repeatKeyStartFrameTime).TotalMilliseconds <= 100))
                        repeatKeyPreviousFrameTime = -timestamp;
                    else
                    {
                        // When the delay ends, the last frame before it becomes both the start and
                        // the previous time, so the first repeat reports small elapsed values.
                        // With a frame at 1117 after -1083, both become 1083 and the repeat gets
                        // 34 ms elapsed and 34 ms since the last frame.
                        if (repeatKeyPreviousFrameTime.Ticks < 0)
                            repeatKeyStartFrameTime = repeatKeyPreviousFrameTime = -repeatKeyPreviousFrameTime;
                        // Only the most recently added key is repeated, with the time since
                        // repeats began and the time since the last frame. The loop ends as soon
                        // as the GeoView reports the repeat as not handled.
                        if (!Element.OnGeoViewKeyDown(repeatKeys.Last(), true, timestamp - repeatKeyStartFrameTime, timestamp - repeatKeyPreviousFrameTime, out bool continuesOnNextFrame))
                            EndKeyLoop();
                        // Storing a positive time here skips the delay branch on later frames.
                        // After the repeat at 1117, a frame at 1150 gets 67 ms elapsed and 33 ms
                        // since the last frame.
                        repeatKeyPreviousFrameTime = timestamp;
                    }
                }
            }
            else
                EndKeyLoop();
        }

        /// <summary>
        /// Calls <see cref="GeoView.OnGeoViewHolding(Point, DeviceIndependentPointingDevice)"/>.
        /// </summary>
        /// <param name="screenLocation">Point of interaction.</param>
        /// <param name="device">The input device used.</param>
        /// <returns>Indication of whether the event was responded to.</returns>
        protected bool OnHoldBegin(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            return Element.OnGeoViewHolding(screenLocation, device);
        }

        /// <summary>
        /// Calls <see cref="GeoView.OnGeoViewHoldEnded(Point, DeviceIndependentPointingDevice)"/>.
        /// </summary>
        /// <param name="screenLocation">Point of interaction.</param>
        /// <param name="device">The device used for this interaction.</param>
        /// <returns>Indication of whether the event was responded to.</returns>
        protected bool OnHoldEnd(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            return Element.OnGeoViewHoldEnded(screenLocation, device);
        }

        /// <summary>
        /// Indication of whether the <paramref name="keyName"/> key is pressed.
        /// </summary>
        /// <param name="keyName">The name of the key. Use one of the <c>*KeyName</c> constants.</param>
        public abstract bool IsKeyPressed(string keyName);

        /// <summary>
        /// Indication of whether the <paramref name="modifierKeyName"/> key is pressed
        /// in conjunction with, and to modify, some primary input event.
        /// </summary>
        /// <param name="modifierKeyName">The name of the key. Use one of the <c>*KeyName</c> constants.</param>
        public abstract bool IsModifierKeyPressed(string modifierKeyName);

        /// <summary>
        /// Gets indication of whether the interaction handler simulates or supports flick events.
        /// If this is <c>false</c>, <see cref="CancelFlick"/> does nothing.
        /// </summary>
        public abstract bool SimulatesFlick { get; }

        /// <summary>
        /// Cancels the flick that's still in progress. If none is in progress, does nothing.
        /// </summary>
        public virtual void CancelFlick() { }
    }
}
