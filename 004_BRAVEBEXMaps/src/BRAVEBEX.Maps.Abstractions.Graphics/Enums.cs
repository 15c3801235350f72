namespace BRAVEBEX.Maps.Abstractions.Graphics
{
    /// <summary>Geometry a graphic model is drawn as (see GraphicsOverlayManager.CreateGeometry).</summary>
    public enum QSGeometryType
    {
        TypePoint,
        TypeLine,
        TypeMultiLine,
        TypePolygon,
        TypeBox
    }

    /// <summary>Views a graphic is drawn in.</summary>
    public enum QSGraphicSurface
    {
        SurfaceMap,
        SurfaceScene,
        SurfaceMapAndScene
    }

    /// <summary>Graphics overlays created by GraphicsOverlayManager; the name is the overlay id.</summary>
    public enum QSOverlayType
    {
        SmartScratchPad,
        ReferencedLocation,
        CursorPosition,
        SpatialAnchor,
        Text,
        DualMeasuring,
        FlightPath,
        Aircraft,
        AOI,
        PhotoLocation
    }

    /// <summary>Marker styles (Circle…Square) and line styles (Solid…Dot).</summary>
    public enum SymbolStyle
    {
        Circle,
        Cross,
        Diamond,
        Pentagon,
        Square,
        Solid,
        Dash,
        DashDot,
        DashDotDot,
        Dot
    }

    public enum FontWeight
    {
        Normal,
        Bold
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    public enum GraphicsInteractions
    {
        Click,
        MouseLeftButtonDown
    }
}
