using System.Runtime.CompilerServices;
using OSGeo.GDAL;

namespace BRAVEBEX.Definitions.General
{
    public static class CustomGdalConfiguration
    {
        /// <summary>
        /// Sets GDAL up before first use: the GDAL in use registers its GeoTIFF support when its class is initialised,
        /// so this runs that initialisation now (once per process), where a failure is reported to the caller.
        /// </summary>
        public static void ConfigureGdal()
        {
            RuntimeHelpers.RunClassConstructor(typeof(Gdal).TypeHandle);
        }
    }
}
