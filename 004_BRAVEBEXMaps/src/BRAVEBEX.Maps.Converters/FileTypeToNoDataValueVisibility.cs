/*
 * Shows a no-data-value control only for TIFF files. Any other file type, and any value that is
 * not a FileType, collapses it.
 */
using BRAVEBEX.Icons;
using BRAVEBEX.Maps.Manager;
using System;
using System.Globalization;
using System.Windows;

namespace BRAVEBEX.Maps.Converters
{
	public class FileTypeToNoDataValueVisibilityConverter: BaseSingleValueConverter
	{
		#region implemented abstract members of BaseValueConverter

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is FileType)
			{
				FileType fileType = (FileType)value;
				// For example, FileType.TIFF gives Visible, and every other enum member gives
				// Collapsed, so the element takes no layout space.
				return  fileType == FileType.TIFF ? Visibility.Visible : Visibility.Collapsed;
			}
			return Visibility.Collapsed;
		}

		#endregion
	}
}
