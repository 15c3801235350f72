/*
 * Maps a visibility flag to the open-eye or closed-eye icon, looked up by name in the shared image
 * resource access.
 */
using System;
using System.Globalization;
using BRAVEBEX.Icons;

namespace BRAVEBEX.Maps.Elevation.Converter
{
	public class BoolToEyeIconConverter : BaseSingleValueConverter
	{
		#region implemented abstract members of BaseValueConverter

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The unboxing cast throws when the bound value is null or not a bool. True picks
			// Info.eye_visible and false picks Info.eye_hidden.
			var isVisible = (bool)value;
			var factory = ImageResourceAccess.Instance;
			if (isVisible)
				return factory.SearchIconRequest("Info.eye_visible");
			return factory.SearchIconRequest("Info.eye_hidden");
		}

		#endregion
	}
}
