/*
 * Turns a bound file path into just its file name for display, and yields an empty string when the
 * value is not a string or when Path.GetFileName throws.
 */
using BRAVEBEX.Icons;
using System;
using System.Globalization;
using System.IO;

namespace BRAVEBEX.Maps.Converters
{
	public class FilePathToFileNameConverter: BaseSingleValueConverter
	{
		#region implemented abstract members of BaseValueConverter

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is string filePath)
            {
                // Any exception from GetFileName is swallowed, so the caller gets the empty string
                // instead. A path such as C:\maps\tile.tif yields tile.tif.
                try
                {
                    return Path.GetFileName(filePath);
                }
                catch { }
            }
            return "";
		}

		#endregion
	}
}
