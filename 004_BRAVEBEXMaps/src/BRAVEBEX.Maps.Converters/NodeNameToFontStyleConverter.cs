/*
 * Italicises tree node names that are empty or equal to the localized "unnamed" text, so that
 * placeholder names stand apart from real ones.
 */
using BRAVEBEX.Icons;
using BRAVEBEX.Definitions.Localization;
using System;
using System.Globalization;
using System.Windows;

namespace BRAVEBEX.Maps.Converters
{
	public class NodeNameToFontStyleConverter: BaseSingleValueConverter
	{
		#region implemented abstract members of BaseValueConverter

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string name)
            {
                // A null value fails the string test above and gets Normal. Only an empty string,
                // or the exact Language.Unnamed text, gets Italic.
                if(string.IsNullOrEmpty(name) || name == Language.Unnamed)
                {
                    return FontStyles.Italic;
                }
            }

            return FontStyles.Normal;
		}

		#endregion
	}
}
