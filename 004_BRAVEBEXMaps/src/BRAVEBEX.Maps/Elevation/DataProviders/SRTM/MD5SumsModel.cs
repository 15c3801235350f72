/*
 * JSON shape for the checksum file: file id mapped to MD5 hex.
 */
using System.Collections.Generic;

namespace BRAVEBEX.Maps.Elevation.DataProviders.SRTM
{
    class MD5SumsModel
    {
        public Dictionary<string, string> MD5Sums { get; set; }
    }
}
