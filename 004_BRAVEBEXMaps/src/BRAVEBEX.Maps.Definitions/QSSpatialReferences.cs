/*
 * Shared spatial references: one created from identifier 102100, one taken from
 * SpatialReferences.Wgs84.
 */
using Esri.ArcGISRuntime.Geometry;

namespace BRAVEBEX.Maps.Definitions
{
	public static class QSSpatialReferences
	{
		public static SpatialReference Mercator = SpatialReference.Create(102100);
		public static SpatialReference Wgs84 = SpatialReferences.Wgs84;
	}
}
