/*
 * Wraps a native DirectX rendering device for a geo view and the separate native DX state object
 * that comes with it. It calls into native code through P/Invoke for pausing, device-state checks,
 * the rendering mode, a software pixel buffer, the surface pointer and lock/unlock callbacks. The
 * constructor creates both native objects in one call, keeping the device in the base handle and
 * the state in DxStateHandle, and every later state call passes DxStateHandle. Each native call
 * can hand back an error-info handle, which DxCheckError turns into a message and by default
 * raises as ArcGISDirectXException. Callback registration keeps the managed delegates in fields
 * but holds the caller's listener only through a weak reference.
 */
using Esri.ArcGISRuntime;
using System;
using System.Diagnostics.CodeAnalysis;

namespace RuntimeCoreNet
{
/// <summary>
/// Adds the DX state handle and its callbacks on top of the base device wrapper, whose own handle
/// holds the native device pointer.
/// </summary>
internal class CoreDxDevice : RuntimeCoreNet.GeneratedWrappers.CoreDevice
{
    /// <summary>
    /// Every DllImport below binds to this one library, so changing it moves all of them together.
    /// </summary>
    private const string UIInteropDll = "RuntimeCoreNet200_4.WPF.dll";

    /// <summary>
    /// One native call yields two handles, the device and the DX state, plus an optional error-info
    /// pointer written through outErrorInfo.
    /// </summary>
    [System.Runtime.InteropServices.DllImport(UIInteropDll, EntryPoint="CoreRT_DxDevice_create")]
    private static extern unsafe void CoreRT_DxDevice_create(out System.IntPtr device, out System.IntPtr dx_state, System.IntPtr geoViewHandle, System.Boolean createWithDepthBuffer, System.Boolean forceSoftwareRendering,  System.IntPtr* outErrorInfo);

    /// <summary>
    /// Destruction takes the DX state handle, not the device handle; the device itself is released
    /// by the base class.
    /// </summary>
    [System.Runtime.InteropServices.DllImport(UIInteropDll, EntryPoint="CoreRT_DxDevice_destroy")]
    private static extern unsafe void CoreRT_DxDevice_destroy(System.IntPtr dx_state, System.IntPtr* outErrorInfo);

    [System.Runtime.InteropServices.DllImport(UIInteropDll, EntryPoint="CoreRT_DxState_pause")]
    private static extern unsafe void CoreRT_DxState_pause(System.IntPtr dx_state, RuntimeCoreNet.GeneratedWrappers.CoreGraphicsHardwareResources resources,  System.IntPtr* outErrorInfo);

    /// <summary>
    /// Native code keeps the passed delegate, so the managed side must keep a strong reference to
    /// it for as long as it stays registered, which the delegate fields below do.
    /// </summary>
    [System.Runtime.InteropServices.DllImport(UIInteropDll, EntryPoint="CoreRT_DxState_setPauseCompletedCallback")]
    private static extern unsafe void CoreRT_DxState_setPauseCompletedCallback(System.IntPtr dx_state, PrivateCoreGeoView_PauseCompleted pauseCompleted,  System.IntPtr* outErrorInfo);

    /// <summary>
    /// The result is written as a signed byte; CheckDeviceState treats any nonzero value as a
    /// healthy device.
    /// </summary>
    [System.Runtime.InteropServices.DllImport(UIInteropDll, EntryPoint="CoreRT_DxState_checkDeviceState")]
    private static extern unsafe void CoreRT_DxState_checkDeviceState(System.IntPtr dx_state, System.SByte* isDeviceOk,  System.IntPtr* outErrorInfo);

    [System.Runtime.InteropServices.DllImport(UIInteropDll, EntryPoint="CoreRT_DxState_getDxRenderingMode")]
    private static extern unsafe void CoreRT_DxState_getDxRenderingMode(System.IntPtr dx_state, out System.Int32 dxRenderingMode,  System.IntPtr* outErrorInfo);

    [System.Runtime.InteropServices.DllImport(UIInteropDll, EntryPoint="CoreRT_DxState_setSoftwarePixelBuffer")]
    private static extern unsafe void CoreRT_DxState_setSoftwarePixelBuffer(System.IntPtr dx_state, System.IntPtr pixel_buffer,  System.IntPtr* outErrorInfo);

    [System.Runtime.InteropServices.DllImport(UIInteropDll, EntryPoint="CoreRT_DxState_getD3DSurface")]
    private static extern unsafe void CoreRT_DxState_getD3DSurface(System.IntPtr dx_state, out System.IntPtr outSurfaceInfo,  System.IntPtr* outErrorInfo);

    [System.Runtime.InteropServices.DllImport(UIInteropDll, EntryPoint="CoreRT_DxState_setLockRequestedCallback")]
    private static extern unsafe void CoreRT_DxState_setLockRequestedCallback(System.IntPtr dx_state, PrivateCoreGeoView_LockSurfaceRequested lockRequested,  System.IntPtr* outErrorInfo);

    [System.Runtime.InteropServices.DllImport(UIInteropDll, EntryPoint="CoreRT_DxState_setUnlockRequestedCallback")]
    private static extern unsafe void CoreRT_DxState_setUnlockRequestedCallback(System.IntPtr dx_state, PrivateCoreGeoView_UnlockSurfaceRequested unlockRequested,  System.IntPtr* outErrorInfo);

    /// <summary>
    /// Reads the error text and frees the native error object in the same call, so the error handle
    /// must not be used again afterwards.
    /// </summary>
    [System.Runtime.InteropServices.DllImport(UIInteropDll, EntryPoint="CoreRT_DxErrorInfo_getInfoAndDestroy")]
    private static extern void CoreRT_DxErrorInfo_getInfoAndDestroy(System.IntPtr dx_error_info, out RuntimeCoreNet.GeneratedWrappers.CoreInteropString info);

    // This is an action assigned to get called by DxCheckError (defined below) if an error is detected.
    private static System.Action<string> _dxErrorHandler = Esri.ArcGISRuntime.ArcGISDirectXException.HandleDxError;

    /// <summary>
    /// Strong references to the delegates handed to native code; clearing them while still
    /// registered would let the garbage collector reclaim a delegate native code may still call.
    /// </summary>
    private PrivateCoreGeoView_LockSurfaceRequested _delegateToReceiveNativeCallForLockSurfaceRequestedCallback;
    private PrivateCoreGeoView_UnlockSurfaceRequested _delegateToReceiveNativeCallForUnlockSurfaceRequestedCallback;
    /// <summary>
    /// A weak reference, so registering a listener does not keep it alive; once it is collected,
    /// the lock and unlock callbacks silently do nothing.
    /// </summary>
    private System.WeakReference<ICoreCallback_GeoView_LockSurface> _weakRefToInterfaceFromSetLockSurfaceRequestCallback;
    private PrivateCoreGeoView_PauseCompleted _delegateToReceiveNativeCallForPauseCompletedCallback;
    private System.WeakReference<ICoreCallback_GeoView_PauseCompleted> _weakRefToInterfaceFromPauseCompletedCallback;

    /// <summary>
    /// Zero until the constructor succeeds and again after PrivateDestroyHandle runs; the native
    /// calls below pass it without checking it first.
    /// </summary>
    internal System.IntPtr DxStateHandle { get; private set; }

    /// <summary>
    /// A zero handle means success. Otherwise the message is read, the native error object is
    /// freed, and the handler runs only when throwOnFailure is true. With false the error is
    /// consumed and dropped, which the unregister paths use.
    /// </summary>
    internal static void DxCheckError(System.IntPtr errorInfoHandle, System.Boolean throwOnFailure = true)
    {
        if (errorInfoHandle == System.IntPtr.Zero)
            return;

        var pInternalInfo = new RuntimeCoreNet.GeneratedWrappers.CoreInteropString();
        #pragma warning disable CS0618 // Type or member is obsolete
        var _traceHandle_CoreRT_DxErrorInfo_getInfoAndDestroy = RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.BeginNativeCall("CoreRT_DxErrorInfo_getInfoAndDestroy", errorInfoHandle);
        CoreRT_DxErrorInfo_getInfoAndDestroy(errorInfoHandle, out pInternalInfo);
        RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.HandleDestroyed(_traceHandle_CoreRT_DxErrorInfo_getInfoAndDestroy, errorInfoHandle);
        // Only clears the local copy of the parameter; the caller's variable still holds the
        // now-freed handle.
        errorInfoHandle = System.IntPtr.Zero;
        #pragma warning restore CS0618 // Type or member is obsolete

        // We now have the error
        var info = RuntimeCoreNet.GeneratedWrappers.Interop.ConvertString(pInternalInfo);

        // Copying the static field into a local means the null check and the call see the same
        // handler.
        var handlerToCall = _dxErrorHandler;
        if (handlerToCall != null && throwOnFailure)
        {
            // The default handler throws, so control does not return to the caller after a
            // reported error; a null message is replaced by a fixed fallback text.
            handlerToCall(info ?? "Unknown DirectX Error");
        }
    }

#pragma warning disable 108, 114
    /// <summary>
    /// Starts the base with a zero handle and stores the real handles only after the native create
    /// call reports no error.
    /// </summary>
    public unsafe CoreDxDevice(RuntimeCoreNet.GeneratedWrappers.CoreGeoView coreGeoView, System.Boolean forceSoftwareRendering = false) : base(System.IntPtr.Zero)
    {
        System.IntPtr dx_state = System.IntPtr.Zero;
        System.IntPtr device = System.IntPtr.Zero;
        System.IntPtr errorHandle;

        // The depth buffer is turned off only for a CoreMapView; any other geo view type gets one,
        // for example true for a view that is not a CoreMapView.
        bool depthBufferEnabled = !(coreGeoView is RuntimeCoreNet.GeneratedWrappers.CoreMapView);

        #pragma warning disable CS0618 // Type or member is obsolete
        // this.Handle is still zero here, because SetHandle runs only after the create call.
        var _traceHandle_CoreRT_DxDevice_create = RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.BeginNativeCall("CoreRT_DxDevice_create", this.Handle);
        CoreRT_DxDevice_create(out device, out dx_state, ((RuntimeCoreNet.GeneratedWrappers.CoreWrapperBase)coreGeoView).Handle, depthBufferEnabled, forceSoftwareRendering, &errorHandle);
        RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.HandleReceived(_traceHandle_CoreRT_DxDevice_create, typeof(CoreDxDevice).Name, device);
        RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.HandleReceived(_traceHandle_CoreRT_DxDevice_create, "CoreDxState", dx_state);
        RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.EndNativeCall(_traceHandle_CoreRT_DxDevice_create, device, errorHandle);
        #pragma warning restore CS0618 // Type or member is obsolete

        // On failure the exception leaves the constructor before either handle is stored, so this
        // object keeps neither the device nor the DX state.
        DxCheckError(errorHandle);

        // Hands the device pointer to the base class, which owns it from here, while the state
        // pointer stays in DxStateHandle.
        SetHandle(device);
        DxStateHandle = dx_state;
    }
#pragma warning restore 108, 114

    /// <summary>
    /// Releases the base device first, then the DX state, with both calls reporting into the same
    /// error pointer supplied by the caller.
    /// </summary>
    protected override unsafe void PrivateDestroyHandle(System.IntPtr * errorInfoHandle)
    {
        base.PrivateDestroyHandle(errorInfoHandle);

        // Skips the native destroy when the state was never created or has already been destroyed.
        if (DxStateHandle != System.IntPtr.Zero)
        {
            #pragma warning disable CS0618 // Type or member is obsolete
            var _traceHandle_CoreRT_DxDevice_destroy = RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.BeginNativeCall("CoreRT_DxDevice_destroy", DxStateHandle);
            CoreRT_DxDevice_destroy(DxStateHandle, errorInfoHandle);
            RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.HandleDestroyed(_traceHandle_CoreRT_DxDevice_destroy, DxStateHandle);
            #pragma warning restore CS0618 // Type or member is obsolete
        }

        // Resetting to zero makes a repeated call skip the native destroy.
        DxStateHandle = IntPtr.Zero;
    }

    /// <summary>
    /// Passing null to both setters unregisters the native pause, lock and unlock callbacks and
    /// drops the stored delegates and weak references.
    /// </summary>
    protected override void DisposeCallbacks()
    {
        base.DisposeCallbacks();
        
        SetPauseCompletedCallback(null);
        SetLockSurfaceCallbacks(null);
    }

    /// <summary>
    /// The resources value is passed straight to native code; errors are raised through
    /// DxCheckError.
    /// </summary>
    public unsafe void Pause(RuntimeCoreNet.GeneratedWrappers.CoreGraphicsHardwareResources resources)
    {
        System.IntPtr errorHandle;

        #pragma warning disable CS0618 // Type or member is obsolete
        var _traceHandle_CoreRT_DxState_pause = RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.BeginNativeCall("CoreRT_DxState_pause", DxStateHandle);
        CoreRT_DxState_pause(DxStateHandle, resources, &errorHandle);
        RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.EndNativeCall(_traceHandle_CoreRT_DxState_pause, System.IntPtr.Zero, errorHandle);
        #pragma warning restore CS0618 // Type or member is obsolete

        DxCheckError(errorHandle);
    }

    /// <summary>
    /// Replaces any existing registration: the old one is cleared first with errors ignored, then a
    /// non-null listener is registered with errors thrown. Passing null only clears. Calls after
    /// disposal do nothing.
    /// </summary>
    public unsafe void SetPauseCompletedCallback(ICoreCallback_GeoView_PauseCompleted pauseCompleted)
    {
        if (IsDisposed)
            return;
            
        System.IntPtr errorHandle;            

        // The weak-reference field doubles as the marker that a native callback is currently
        // registered.
        if (_weakRefToInterfaceFromPauseCompletedCallback != null)
        {
            #pragma warning disable CS0618 // Type or member is obsolete
            var _traceHandle_CoreRT_DxState_setPauseCompletedCallback = RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.BeginNativeCall("CoreRT_DxState_setPauseCompletedCallback", DxStateHandle);
            CoreRT_DxState_setPauseCompletedCallback(DxStateHandle, null, &errorHandle);
            RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.EndNativeCall(_traceHandle_CoreRT_DxState_setPauseCompletedCallback, System.IntPtr.Zero, errorHandle);
            #pragma warning restore CS0618 // Type or member is obsolete
            // Errors are not thrown here, so a failed unregister still lets the fields be cleared
            // and a new listener be registered.
            DxCheckError(errorHandle, false);

            _weakRefToInterfaceFromPauseCompletedCallback = null;
            _delegateToReceiveNativeCallForPauseCompletedCallback = null;
        }

        if (pauseCompleted != null)
        {
            _weakRefToInterfaceFromPauseCompletedCallback = new System.WeakReference<ICoreCallback_GeoView_PauseCompleted>(pauseCompleted);
            // Stored in a field before being handed to native code, so the delegate stays
            // reachable while native code holds it.
            _delegateToReceiveNativeCallForPauseCompletedCallback = this.OnPrivateCoreGeoView_PauseCompleted;
            #pragma warning disable CS0618 // Type or member is obsolete
            var _traceHandle_CoreRT_DxState_setPauseCompletedCallback = RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.BeginNativeCall("CoreRT_DxState_setPauseCompletedCallback", DxStateHandle);
            CoreRT_DxState_setPauseCompletedCallback(DxStateHandle, _delegateToReceiveNativeCallForPauseCompletedCallback, &errorHandle);
            RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.EndNativeCall(_traceHandle_CoreRT_DxState_setPauseCompletedCallback, System.IntPtr.Zero, errorHandle);
            #pragma warning restore CS0618 // Type or member is obsolete
            DxCheckError(errorHandle);
        }
    }


    /// <summary>
    /// Called from native code; returns quietly when no listener is registered or the weakly held
    /// listener has already been collected.
    /// </summary>
    private void OnPrivateCoreGeoView_PauseCompleted()
    {
        ICoreCallback_GeoView_PauseCompleted tgt;
        if (_weakRefToInterfaceFromPauseCompletedCallback == null || !_weakRefToInterfaceFromPauseCompletedCallback.TryGetTarget(out tgt))
            return;


        #pragma warning disable CS0618 // Type or member is obsolete
        var _traceHandle_GeoView_pauseCompleted = RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.BeginCallback("GeoView_pauseCompleted", this.Handle);
        tgt.PauseCompleted();
        RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.EndCallback(_traceHandle_GeoView_pauseCompleted);
        #pragma warning restore CS0618 // Type or member is obsolete
    }

    /// <summary>
    /// Asks native code whether the device is still usable and raises an error when the query
    /// itself fails.
    /// </summary>
    public unsafe System.Boolean CheckDeviceState()
    {
        System.SByte isDeviceOk;
        System.IntPtr errorHandle;

        #pragma warning disable CS0618 // Type or member is obsolete
        var _traceHandle_CoreRT_DxState_checkDeviceState = RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.BeginNativeCall("CoreRT_DxState_checkDeviceState", DxStateHandle);
        CoreRT_DxState_checkDeviceState(DxStateHandle, &isDeviceOk, &errorHandle);
        RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.EndNativeCall(_traceHandle_CoreRT_DxState_checkDeviceState, System.IntPtr.Zero, errorHandle);
        #pragma warning restore CS0618 // Type or member is obsolete

        DxCheckError(errorHandle);

        // Converts the native byte flag: 0 gives false and any other value, such as 1 or -1, gives
        // true.
        return isDeviceOk != 0;
    }

    /// <summary>
    /// Static, so it can be called with a null device; in that case a zero state handle is passed
    /// to native code and the result depends entirely on how native code handles it.
    /// </summary>
    internal static unsafe System.Int32 GetDxRenderingMode(CoreDxDevice device)
    {
        // Starts at 0, which is the value returned if native code leaves the out value unchanged.
        var dxRenderingMode = 0;
        var dxState = device?.DxStateHandle ?? IntPtr.Zero;
        System.IntPtr errorHandle;

        #pragma warning disable CS0618 // Type or member is obsolete
        var _traceHandle_CoreRT_DxState_getDxRenderingMode = RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.BeginNativeCall("CoreRT_DxState_getDxRenderingMode", dxState);
        CoreRT_DxState_getDxRenderingMode(dxState, out dxRenderingMode, &errorHandle);
        RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.EndNativeCall(_traceHandle_CoreRT_DxState_getDxRenderingMode, System.IntPtr.Zero, errorHandle);
        #pragma warning restore CS0618 // Type or member is obsolete

        DxCheckError(errorHandle);

        return dxRenderingMode;
    }

    /// <summary>
    /// The pointer is passed to native code unchanged, and this wrapper keeps no reference to it.
    /// </summary>
    public unsafe void SetSoftwarePixelBuffer(System.IntPtr pixelBuffer)
    {
        System.IntPtr errorHandle;

        #pragma warning disable CS0618 // Type or member is obsolete
        var _traceHandle_CoreRT_DxState_setSoftwarePixelBuffer = RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.BeginNativeCall("CoreRT_DxState_setSoftwarePixelBuffer", DxStateHandle);
        CoreRT_DxState_setSoftwarePixelBuffer(DxStateHandle, pixelBuffer, &errorHandle);
        RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.EndNativeCall(_traceHandle_CoreRT_DxState_setSoftwarePixelBuffer, System.IntPtr.Zero, errorHandle);
        #pragma warning restore CS0618 // Type or member is obsolete

        DxCheckError(errorHandle);
    }

    /// <summary>
    /// Returns the raw surface pointer reported by native code, which is also recorded in the
    /// trace; a failure is raised before it is returned.
    /// </summary>
    public unsafe System.IntPtr GetD3DSurfaceHandle()
    {
        System.IntPtr surfaceInfo = 0;
        System.IntPtr errorHandle;

        #pragma warning disable CS0618 // Type or member is obsolete
        var _traceHandle_CoreRT_DxState_getD3DSurface = RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.BeginNativeCall("CoreRT_DxState_getD3DSurface", DxStateHandle);
        CoreRT_DxState_getD3DSurface(DxStateHandle, out surfaceInfo, &errorHandle);
        RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.EndNativeCall(_traceHandle_CoreRT_DxState_getD3DSurface, surfaceInfo, errorHandle);
        #pragma warning restore CS0618 // Type or member is obsolete

        DxCheckError(errorHandle);

        return surfaceInfo;
    }

    /// <summary>
    /// The lock and unlock callbacks share one listener and one weak reference, so they are always
    /// cleared and set together. If registering the lock callback fails, DxCheckError throws before
    /// the unlock callback is set.
    /// </summary>
    public unsafe void SetLockSurfaceCallbacks(ICoreCallback_GeoView_LockSurface lockSurfaceRequested)
    {
        if (IsDisposed)
            return;
    
        System.IntPtr errorHandle;

        // Both native callbacks are cleared with errors ignored before the fields are nulled, so
        // native code no longer holds delegates that are about to become unreachable.
        if (_weakRefToInterfaceFromSetLockSurfaceRequestCallback != null)
        {
            #pragma warning disable CS0618 // Type or member is obsolete
            var _traceHandle_CoreRT_DxState_setLockRequestedCallback = RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.BeginNativeCall("CoreRT_DxState_setLockRequestedCallback", DxStateHandle);
            CoreRT_DxState_setLockRequestedCallback(DxStateHandle, null, &errorHandle);
            RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.EndNativeCall(_traceHandle_CoreRT_DxState_setLockRequestedCallback, System.IntPtr.Zero, errorHandle);
            #pragma warning restore CS0618 // Type or member is obsolete
            DxCheckError(errorHandle, false);

            #pragma warning disable CS0618 // Type or member is obsolete
            var _traceHandle_CoreRT_DxState_setUnlockRequestedCallback = RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.BeginNativeCall("CoreRT_DxState_setUnlockRequestedCallback", DxStateHandle);
            CoreRT_DxState_setUnlockRequestedCallback(DxStateHandle, null, &errorHandle);
            RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.EndNativeCall(_traceHandle_CoreRT_DxState_setUnlockRequestedCallback, System.IntPtr.Zero, errorHandle);
            #pragma warning restore CS0618 // Type or member is obsolete
            DxCheckError(errorHandle, false);

            _weakRefToInterfaceFromSetLockSurfaceRequestCallback = null;
            _delegateToReceiveNativeCallForLockSurfaceRequestedCallback = null;
            _delegateToReceiveNativeCallForUnlockSurfaceRequestedCallback = null;
        }

        if (lockSurfaceRequested != null)
        {
            // All three fields are set before any native call, so the delegates are reachable by
            // the time native code receives them.
            _weakRefToInterfaceFromSetLockSurfaceRequestCallback = new System.WeakReference<ICoreCallback_GeoView_LockSurface>(lockSurfaceRequested);
            _delegateToReceiveNativeCallForLockSurfaceRequestedCallback = new PrivateCoreGeoView_LockSurfaceRequested(this.OnPrivateCoreGeoView_LockSurfaceRequested);
            _delegateToReceiveNativeCallForUnlockSurfaceRequestedCallback = new PrivateCoreGeoView_UnlockSurfaceRequested(this.OnPrivateCoreGeoView_UnlockSurfaceRequested);
            #pragma warning disable CS0618 // Type or member is obsolete
            var _traceHandle_CoreRT_DxState_setLockRequestedCallback = RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.BeginNativeCall("CoreRT_DxState_setLockRequestedCallback", DxStateHandle);
            CoreRT_DxState_setLockRequestedCallback(DxStateHandle, _delegateToReceiveNativeCallForLockSurfaceRequestedCallback, &errorHandle);
            RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.EndNativeCall(_traceHandle_CoreRT_DxState_setLockRequestedCallback, System.IntPtr.Zero, errorHandle);
            #pragma warning restore CS0618 // Type or member is obsolete
            DxCheckError(errorHandle);

            #pragma warning disable CS0618 // Type or member is obsolete
            var _traceHandle_CoreRT_DxState_setUnlockRequestedCallback = RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.BeginNativeCall("CoreRT_DxState_setUnlockRequestedCallback", DxStateHandle);
            CoreRT_DxState_setUnlockRequestedCallback(DxStateHandle, _delegateToReceiveNativeCallForUnlockSurfaceRequestedCallback, &errorHandle);
            RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.EndNativeCall(_traceHandle_CoreRT_DxState_setUnlockRequestedCallback, System.IntPtr.Zero, errorHandle);
            #pragma warning restore CS0618 // Type or member is obsolete
            DxCheckError(errorHandle);
        }
    }


    /// <summary>
    /// Forwards the native resize flag to the listener, or does nothing when it is gone.
    /// </summary>
    private void OnPrivateCoreGeoView_LockSurfaceRequested(System.Boolean wasResized)
    {
        ICoreCallback_GeoView_LockSurface tgt;
        if (_weakRefToInterfaceFromSetLockSurfaceRequestCallback == null || !_weakRefToInterfaceFromSetLockSurfaceRequestCallback.TryGetTarget(out tgt))
            return;


        #pragma warning disable CS0618 // Type or member is obsolete
        var _traceHandle_GeoView_lockSurfaceRequested = RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.BeginCallback("GeoView_lockSurfaceRequested", this.Handle);
        tgt.LockSurfaceRequested(wasResized);
        RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.EndCallback(_traceHandle_GeoView_lockSurfaceRequested);
        #pragma warning restore CS0618 // Type or member is obsolete
    }

    /// <summary>
    /// Mirrors the lock handler and uses the same weak reference, so lock and unlock requests
    /// always reach the same listener.
    /// </summary>
    private void OnPrivateCoreGeoView_UnlockSurfaceRequested(System.Boolean wasResized)
    {
        ICoreCallback_GeoView_LockSurface tgt;
        if (_weakRefToInterfaceFromSetLockSurfaceRequestCallback == null || !_weakRefToInterfaceFromSetLockSurfaceRequestCallback.TryGetTarget(out tgt))
            return;


        #pragma warning disable CS0618 // Type or member is obsolete
        var _traceHandle_GeoView_unlockSurfaceRequested = RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.BeginCallback("GeoView_unlockSurfaceRequested", this.Handle);
        tgt.UnlockSurfaceRequested(wasResized);
        RuntimeCoreNet.GeneratedWrappers.InteropTrace.Log.EndCallback(_traceHandle_GeoView_unlockSurfaceRequested);
        #pragma warning restore CS0618 // Type or member is obsolete
    }
}

} // RuntimeCoreNet
