using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Esri.ArcGISRuntime.UI.Controls;

namespace Esri.ArcGISRuntime.UI
{
  /// <summary>
  /// Collects information about the input device used to interact.
  /// </summary>
  internal sealed class DeviceIndependentPointingDevice : IDeviceIndependentPointingDevice
  {
    /// <summary>
    /// Initializes a new instance of <see cref="DeviceIndependentPointingDevice"/> from a ManipulationDelta event arg.
    /// </summary>
    /// <param name="device">Device provided by delta event.</param>
    /// <param name="stylus">Stylus device provided by delta event.</param>
    public DeviceIndependentPointingDevice(InputDevice device, StylusDevice stylus)
    {
      // -1 marks a device with no pointer ID, such as the mouse.
      PointerID = -1;
      TabletDeviceType? tabletDeviceType = default(TabletDeviceType?);
      // An explicit stylus argument takes precedence over the device argument.
      if (stylus != null)
      {
        PointerID = stylus.Id;
        tabletDeviceType = stylus.TabletDevice.Type;
      }
      else if (device is StylusDevice sd && sd.TabletDevice != null)
      {
        PointerID = sd.Id;
        tabletDeviceType = sd.TabletDevice.Type;
      }
      else if (device is TabletDevice tabletDevice)
      {
        PointerID = tabletDevice.Id;
        tabletDeviceType = tabletDevice.Type;
      }
      else if (device is TouchDevice touchDevice)
      {
        PointerID = touchDevice.Id;
        tabletDeviceType = TabletDeviceType.Touch;
      }
      else if (device is MouseDevice)
        Type = DeviceType.Mouse;
      else if (device?.GetType().FullName == "System.Windows.Input.ManipulationDevice")
        Type = DeviceType.Touch;

      // Type stays at its default when no branch above sets it.
      if (tabletDeviceType != null)
      {
        switch (tabletDeviceType.Value)
        {
          case TabletDeviceType.Stylus:
            Type = DeviceType.Stylus;
            break;
          case TabletDeviceType.Touch:
            Type = DeviceType.Touch;
            break;
        }
      }
    }

    /// <summary>
    /// Source input pointer ID.
    /// </summary>
    internal int PointerID { get; private set; }

    /// <summary>
    /// The current mouse button associated with this pointer, if any.
    /// </summary>
    public Button PointingDeviceButton { get; set; }

    /// <summary>
    /// The type of the device that originated the current pointer state.
    /// </summary>
    public DeviceType Type { get; private set; }

    /// <summary>
    /// The number of active pointers, taking into account secondary pointers that were filtered out.
    /// </summary>
    public int PointerCount { get; set; }

    /// <summary>
    /// Mouse buttons that can be associated with a pointer.
    /// </summary>
    internal enum Button
    {
      /// <summary>
      /// None is the default value, so a PointingDeviceButton that is never assigned reads as None.
      /// </summary>
      None = 0,
      Left = 1,
      Middle = 2,
      Right = 3,
      Unknown = 4,
    }
  }
}
