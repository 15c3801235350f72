namespace BRAVEBEX.Maps.MapManagement.Definitions
{
	/// <summary>
	/// Type of the grid eg. none MGRS.
	/// </summary>
    public enum GridType
    {
		/// <summary>
		/// Generic_None.
		/// </summary>
		[System.ComponentModel.Description("Generic_None")]
		None,
		/// <summary>
		/// WGS84.
		/// </summary>
		[System.ComponentModel.Description("WGS84")]
		WGS84,
		/// <summary>
		/// MGRS.
		/// </summary>
		[System.ComponentModel.Description("MGRS")]
		MGRS
    }
}
