namespace BRAVEBEX.Maps.MapManagement.Definitions
{
	/// <summary>
	/// Types of vector data elements.
	/// </summary>
	public enum VectorDataElementType
	{
		/// <summary>
		/// Area type.
		/// </summary>
		[System.ComponentModel.Description("Generic_Area")]
		Area,
		/// <summary>
		/// Corridor type.
		/// </summary>
		[System.ComponentModel.Description("Generic_Corridor")]
		Corridor,
		/// <summary>
		/// Working zone type.
		/// </summary>
		[System.ComponentModel.Description("Generic_WorkingZone")]
		WorkingZone,
		/// <summary>
		/// No-fly zone type.
		/// </summary>
		[System.ComponentModel.Description("Generic_NoFlyZone")]
		NoFlyZone,
	}
}
