using System;
using System.Runtime.InteropServices;

namespace BRAVEBEX.Maps.Elevation.DataProviders.ALOS
{
    // http://awaresystems.be/imaging/tiff/tifftags/baseline.html
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GeoTiffFileHeader
    {
        /// <summary>
        /// bytes 0 - 1 	"II" (49H,49H) for little-endian(Intel) or "MM" (4DH,4DH) for big-endian(Motorola) 
        /// </summary>
        public ushort endian;
        /// <summary>
        /// bytes 2 - 3 	Fixed value: 42 (2AH)
        /// </summary>
        public ushort file_identifier;
        /// <summary>
        /// bytes 4 - 7 	offset of the first Image File Directory (IFD). The directory may be stored anywhere in the file, 
        /// but must start on a word boundary.Although it is not required that directories be located in ascending order in the file, most readers expect them this way.
        /// The first image file directory normally immediately follows the header. 
        /// </summary>
        public UInt32 offset_image_file_directory;
    }
}
