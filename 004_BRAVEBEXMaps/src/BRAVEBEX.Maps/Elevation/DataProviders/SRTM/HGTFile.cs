/*
 * Holds one HGT tile in memory as raw bytes, together with the degree position of its south-west
 * corner, and turns coordinates into byte offsets to read or edit it. Samples are big-endian
 * 16-bit signed values with rows stored from the north edge down. That is why every method
 * computes offsets as (PointsPerCell - row - 1) * PointsPerCell * 2 + column * 2. Edits change the
 * same array that ExportHGTFile writes back to disk.
 */
using BRAVEBEX.Definitions.Geodesy;
using System.Collections.Generic;
using System.IO;

namespace BRAVEBEX.Maps.Elevation.DataProviders.SRTM
{
    public class HGTFile
    {
        public string FileName { get; }
        double Latitude { get; }
        double Longitude { get; }
        int PointsPerCell { get; }
        byte[] HgtData { get; }

        public HGTFile(string fileName, double latitude, double longitude, int pointsPerCell, byte[] hgtData)
        {
            FileName = fileName;
            Latitude = latitude;
            Longitude = longitude;
            PointsPerCell = pointsPerCell;
            HgtData = hgtData;
        }

        public double ReturnElevationFromCoord(double lat, double lon) /// Input is in WGS84.
        {
            try
            {
                double delta_lat = lat - Latitude; // since the SRTM file is sw corner of the file.
                double delta_lon = lon - Longitude; // since the SRTM file is sw corner of the file.
                // Degree offsets become arc seconds, one sample step each: 0.5 degrees north of
                // the corner gives 1800, and the fraction left over is the interpolation weight.
                double arc_s_lat = (delta_lat) * 60.0 * 60.0;
                double arc_s_lon = (delta_lon) * 60.0 * 60.0;
                int int_arc_s_lat = (int)arc_s_lat; // ROUND_DOWN in .NET is default.
                int int_arc_s_lon = (int)arc_s_lon; // ROUND_DOWN in .NET is default.

                // The clamp keeps the +1 neighbours inside the grid at the north and east edges
                // when PointsPerCell is 3601.
                if (int_arc_s_lat >= 3600)
                {
                    int_arc_s_lat = 3599;
                }

                if (int_arc_s_lon >= 3600)
                {
                    int_arc_s_lon = 3599;
                }

                // With 3601 points and 1800 arc seconds north, the SW sample sits 3601 - 1800 - 1
                // = 1800 rows from the top; NW is one row up and the east pair is 2 bytes further
                // on.
                int Height1 = GetElevationFromBytePos(((PointsPerCell - int_arc_s_lat - 1) * PointsPerCell * 2) + (int_arc_s_lon * 2));     // SW Point
                int Height2 = GetElevationFromBytePos(((PointsPerCell - (int_arc_s_lat + 1) - 1) * PointsPerCell * 2) + (int_arc_s_lon * 2));   // NW Point
                int Height3 = GetElevationFromBytePos(((PointsPerCell - int_arc_s_lat - 1) * PointsPerCell * 2) + ((int_arc_s_lon + 1) * 2));   // SE Point
                int Height4 = GetElevationFromBytePos(((PointsPerCell - (int_arc_s_lat + 1) - 1) * PointsPerCell * 2) + ((int_arc_s_lon + 1) * 2)); // NE Point

                // Bilinear blend: fractions 0.25 north and 0.5 east give NW and NE 0.125 each and
                // SW and SE 0.375 each; a void or out-of-range neighbour adds -1 in its share.
                double delta_lat_mod = arc_s_lat % 1; // 6.5 -> 0.5 // If == 0 then on sw boudary
                double delta_lon_mod = arc_s_lon % 1; // 6.5 -> 0.5
                return (Height2 * delta_lat_mod * (1.0 - delta_lon_mod)) + (Height4 * delta_lat_mod * (delta_lon_mod)) + (Height1 * (1.0 - delta_lat_mod) * (1.0 - delta_lon_mod)) + (Height3 * (1.0 - delta_lat_mod) * (delta_lon_mod));
            }
            catch
            {
                return 0; // Terrible, but will flag if wrong.
            }
        }

        /// <summary>
        /// Returns -1 for an offset outside the array or for the void marker; callers pass even
        /// offsets, so the second byte is in range.
        /// </summary>
        int GetElevationFromBytePos(int bytesPos)
        {
            if (bytesPos < 0 || bytesPos >= (PointsPerCell * PointsPerCell * 2)) /// 2 bytes per value because of short.
            {
                return -1;
            }
            if (HgtData[bytesPos] == 0x80 && HgtData[bytesPos + 1] == 0x00) /// -32768 = void
            {
                return -1;
            }

            // Bytes 0x01 0x2C give 300; 0xFF 0xFF sign-extends through short to -1.
            int finalAlt = (short)((HgtData[bytesPos] << 8) | HgtData[bytesPos + 1]); /// Add one byte to the next and cast it to signed.
            if (finalAlt == -32768) /// If no height info (in ocean or something)
            {
                return 0;
            }
            else
            {
                return finalAlt;
            }
        }

        /// <summary>
        /// Walks every precision-th row and column, which needs precision of at least 1 to advance;
        /// voids are not filtered and come out as -32768.
        /// </summary>
        public List<GeoPosition> ReturnAllElevationEntries(int precision = 1)
        {
            List<GeoPosition> geoPositions = new List<GeoPosition>();
            for (float lat = 0; lat < PointsPerCell; lat += precision)
            {
                for (float lon = 0; lon < PointsPerCell; lon += precision)
                {
                    float lat_mod = lat;
                    float lon_mod = lon;
                    int SRTMPos = (((PointsPerCell - (int)lat_mod - 1) * PointsPerCell * 2) + ((int)(lon_mod) * 2)); ;
                    double latReal = (lat_mod / (double)PointsPerCell) + Latitude;
                    double lonReal = (lon_mod / (double)PointsPerCell) + Longitude;
                    int height = (short)((HgtData[SRTMPos] << 8) | HgtData[SRTMPos + 1]);
                    GeoPosition coord = new GeoPosition(latReal, lonReal, height);
                    geoPositions.Add(coord);
                }
            }
            return geoPositions;
        }

        public bool ModifyElevationAtGivenCoord(GeoPosition coord, int ElevationNew)
        {
            int lat_mod = (int)((coord.Latitude - Latitude) * PointsPerCell);
            int lon_mod = (int)((coord.Longitude - Longitude) * PointsPerCell);
            int SRTMPos = (((PointsPerCell - lat_mod - 1) * PointsPerCell * 2) + (lon_mod * 2)); /// 2 bytes per value because of short.

            if (SRTMPos < 0 || SRTMPos >= (PointsPerCell * PointsPerCell * 2)) /// 2 bytes per value because of short.
            {
                return false;
            }
            if (HgtData[SRTMPos] == 0x80 && HgtData[SRTMPos + 1] == 0x00) /// -32768 = void
            {
                return false;
            }

            // Height 300 gives low byte 0x2C (44) and (300 - 44) >> 8 = 1, stored high byte first
            // as 0x01 0x2C to match the read path.
            byte Lower_Byte = (byte)ElevationNew;
            byte mod_Byte = (byte)(((ElevationNew - Lower_Byte))>>8);

            HgtData[SRTMPos] = mod_Byte;
            HgtData[SRTMPos + 1] = Lower_Byte;

            return true;
        }

        /// <summary>
        /// New bytes go to a Modifyed_ copy first, so the original is deleted only after they are
        /// written, and the delete frees the name for Move. Any failure returns false; a failure
        /// after the delete leaves the data under the Modifyed_ name.
        /// </summary>
        public bool ExportHGTFile(string directory)
        {
            try
            {
                string modFolderPath = directory + "\\Modifyed_" + FileName;
                string trueFolderPath = directory + "\\" + FileName;
                File.WriteAllBytes(modFolderPath, HgtData);
                File.Delete(trueFolderPath);
                File.Move(modFolderPath, trueFolderPath);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
