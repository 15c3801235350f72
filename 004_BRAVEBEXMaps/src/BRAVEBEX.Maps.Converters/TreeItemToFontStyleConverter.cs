/*
 * Renders tree items that have at least one child in italic and all other items, including values
 * that are not TreeItemVM, in normal style.
 */
using BRAVEBEX.Icons;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace BRAVEBEX.Maps.Converters
{
	public class TreeItemToFontStyleConverter: BaseSingleValueConverter
	{
		#region implemented abstract members of BaseValueConverter

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            if (value is GenericViews.Tree.TreeItemVM treeItem)
            {
                // Any() stops at the first child, so the cost stays small even for large subtrees.
                // An empty child list falls through to Normal.
                if (treeItem.ChildItems.Any())
                {
                    return FontStyles.Italic;
                }
            }

            return FontStyles.Normal;
		}

		#endregion
	}
}
