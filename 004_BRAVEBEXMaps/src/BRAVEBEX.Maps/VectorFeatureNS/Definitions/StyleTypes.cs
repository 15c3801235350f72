namespace BRAVEBEX.Maps.VectorFeatureNS.Definitions
{
	/// <summary>
	/// Styles of the maps.
	/// </summary>
    public enum StyleTypes
    {
		/// <summary>
		/// Style for waypoints.
		/// </summary>
		Waypoint,
		/// <summary>
		/// Style for flight path.
		/// </summary>
		FlightPath,
		/// <summary>
		/// Style for flight area.
		/// </summary>
		FlightArea,
		/// <summary>
		/// Style for fly zone.
		/// </summary>
		FlyZone,
		/// <summary>
		/// Style for no-fly zone.
		/// </summary>
		NoFlyZone
    }
}
