/*
 * Contracts for the map sketcher, which edits a base geometry from positions and reports changes
 * through an event, and for persisted map user settings such as a custom elevation file and the
 * last map position.
 */
using System;
using System.Collections.Generic;
using BRAVEBEX.Definitions.Geodesy;

namespace BRAVEBEX.Definitions.Maps
{
    public interface IMapSketcher
    {
        event Action<List<GeoPosition>> BaseGeometryChanged;
        void StartSketcher(IReadOnlyCollection<GeoPosition> geoPoints);
        void TriggerSketcherCMD();
        List<GeoPosition> GetConvexHull();
        List<GeoPosition> GetGeoPoints();
        void ClearSketcherGeometry();
        bool LastGeometryExists();
        void SetViewPointToSketcher();
    }

    public interface IMapsUserSettings
    {
        string CustomElevationFile { get; set; }
        string EncodedLastMapPosition { get; set; }
        void Save();
    }
}
