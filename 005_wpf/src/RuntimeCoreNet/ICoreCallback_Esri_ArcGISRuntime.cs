/*
 * Callback contracts for surface lock and unlock requests, each carrying a resize flag, and for
 * pause completion.
 */
using Esri.ArcGISRuntime;

namespace RuntimeCoreNet;

internal interface ICoreCallback_GeoView_LockSurface
{
    void LockSurfaceRequested(bool wasResized);
    void UnlockSurfaceRequested(bool wasResized);
}

internal interface ICoreCallback_GeoView_PauseCompleted
{
    void PauseCompleted();
}
