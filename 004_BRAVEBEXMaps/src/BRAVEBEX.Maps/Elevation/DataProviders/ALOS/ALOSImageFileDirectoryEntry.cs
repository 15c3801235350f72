using System.Runtime.InteropServices;

namespace BRAVEBEX.Maps.Elevation.DataProviders.ALOS
{
    /// <summary>
    /// See http://www.libtiff.org/TIFF6.pdf for more information.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct ImageFileDirectoryEntry
    {
        /// <summary>
        /// The Tag that identifies the field
        /// </summary>
        public ushort identifier;

        /// <summary>
        /// 1 - BYTE - 8-bit unsigned integer.
        ///
        /// 2 - ASCII - 8-bit byte that contains a 7-bit ASCII code; the last byte must be NUL (binary zero).
        ///
        /// 3 - SHORT - 16-bit (2-byte) unsigned integer.
        ///
        /// 4 - LONG - 32-bit (4-byte) unsigned integer.
        ///
        /// 5 - RATIONAL - Two LONGs: the first represents the numerator of a fraction; the second, the denominator.
        /// </summary>
        public ushort field_type;

        /// <summary>
        /// Number of Values
        /// </summary>
        public uint number_of_values;

        /// <summary>
        /// The value itself or the offset to the value
        /// </summary>
        public uint value_or_offset;
    }
}
