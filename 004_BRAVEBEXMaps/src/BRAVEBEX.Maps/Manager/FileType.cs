namespace BRAVEBEX.Maps.Manager
{
	/// <summary>
	/// Enum with no-data values of image files.
	/// </summary>
    public enum NoDataValue
    {
		[System.ComponentModel.Description("Generic_None")]
		None,
		[System.ComponentModel.Description("Black")]
		Black,
		[System.ComponentModel.Description("White")]
		White
    }
	/// <summary>
	/// Enum with types of image files.
	/// </summary>
    enum FileType
    {
		/// <summary>
		/// Unknown.
		/// </summary>
		Unknown,
	    /// <summary>
	    /// Keep these after Unknown: default(FileType) is 0, which must stay Unknown.
	    /// </summary>
	    TIFF,
	    MMPK,
	    JPEG
    }
}
