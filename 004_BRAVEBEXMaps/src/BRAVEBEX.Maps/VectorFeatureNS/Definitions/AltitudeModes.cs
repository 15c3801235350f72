namespace BRAVEBEX.Maps.VectorFeatureNS.Definitions
{
	/// <summary>
	/// Specifies the altitude mode to use when displaying KML geometry.
	/// </summary>
	public enum AltitudeModes
	{
		/// <summary>
		/// Interpret the geometry coordinates as distances from the terrain surface. The original
		/// altitude is ignored during display, and the geometry is instead placed at the
		/// specified distance above the terrain. This option has the same effect as the
		/// AltitudeMode called 'clampToGround' for placemarks.
		/// </summary>
		ClampToGround,

		/// <summary>
		/// Interpret the altitude as a height above the terrain. For example, a value of
		/// 200 would compute the altitude at each point and then draw the geometry 200
		/// meters above it. Note that such a feature would float above the terrain if the
		/// terrain were to drop away. For placemarks, use the AltitudeMode called 'relativeToGround'.
		/// </summary>
		RelativeToGround,

		/// <summary>
		/// Interpret the geometry coordinates as absolute values measured from mean sea level.
		/// For example, a vertex whose altitude is 100 would be drawn beneath the terrain
		/// surface in locations where the terrain elevation is greater than 100. For placemarks,
		/// use the AltitudeMode called 'absolute'.
		/// </summary>
		Absolute,
	}
}
