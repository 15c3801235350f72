using OSGeo.GDAL;
using OSGeo.OSR;

namespace BRAVEBEX.Maps.Elevation.DataProviders.GDAL
{
	/// <summary>
	/// A data provider for the elevation data loaded from a GDAL supported file.
	/// </summary>
	public interface IGDALDataProvider
	{
		/// <summary>
		/// Returns the minimum and maximum elevation values in the loaded elevation file.
		/// </summary>
		/// <returns>(min, max)</returns>
		(double min, double max) GetMinMaxElevation(IGDALFileContext context);

		/// <summary>
		/// Returns the elevation at the provided location.
		/// </summary>
		/// <param name="lat">Latitude of the location.</param>
		/// <param name="lon">Longitude of the location.</param>
		/// <returns>float - the calculated elevation, bool = if the calculation was successful</returns>
		(float elevation, bool isError) GetElevationGDAL(IGDALFileContext context, double lat, double lon);
		
		/// <summary>
		/// Creates a Dataset object from a file.
		/// </summary>
        IGDALFileContext CreateDataset(string filePath, bool useAsElevation, bool useVirtualFileSystem);

		/// <summary>
		/// The box methods take longitude first, while ContainsPoint takes latitude first.
		/// </summary>
		bool ContainsBox(IGDALFileContext context, double lonLeft, double lonRight, double latBottom, double latTop);
		bool IntersectsBox(IGDALFileContext context, double lonLeft, double lonRight, double latBottom, double latTop);
		bool ContainsPoint(IGDALFileContext context, double lat, double lon);

		void CreateGeoTifFile(string srcTifFilePath, string srcTfwFilePath, string dstGeoTifFilePath);
	}

	/// <summary>
	/// A context is returned even when opening fails. In GDALFileContext, GetLastError returns null
	/// until an error has been recorded.
	/// </summary>
	public interface IGDALFileContext
	{
		/// <summary>
		/// Gets the last error message.
		/// </summary>
		/// <returns>The last error.</returns>
        string GetLastError();
	}
}
