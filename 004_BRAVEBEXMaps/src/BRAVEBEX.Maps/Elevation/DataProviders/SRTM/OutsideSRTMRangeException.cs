/*
 * Exception type with no members of its own, offering only the three usual base-class
 * constructors.
 */
using System;

namespace BRAVEBEX.Maps.Elevation.DataProviders.SRTM
{
    class OutsideSRTMRangeException : System.Exception
    {
        public OutsideSRTMRangeException() { }
        public OutsideSRTMRangeException(string message) : base(message) { }
        public OutsideSRTMRangeException(string message, Exception innerException) : base(message, innerException) { }
    }
}
