/*
 * Delegate signatures for the surface lock, unlock and pause-completed callbacks; the resize flag
 * is marshaled as a one-byte boolean.
 */
using Esri.ArcGISRuntime;
using System.Runtime.InteropServices;

namespace RuntimeCoreNet;

internal delegate void PrivateCoreGeoView_LockSurfaceRequested([MarshalAs( UnmanagedType.I1)] bool wasResized);

internal delegate void PrivateCoreGeoView_UnlockSurfaceRequested([MarshalAs( UnmanagedType.I1)] bool wasResized);

internal delegate void PrivateCoreGeoView_PauseCompleted();
