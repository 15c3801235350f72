/*
 * Resolves the display name of a tree item through the vector dataset manager for a multi-binding.
 * The binding supplies the manager, the tree and the item in that exact order.
 */
using System;
using System.Globalization;
using System.Windows;
using BRAVEBEX.Definitions.Tree;
using BRAVEBEX.Icons;
using BRAVEBEX.Maps.Abstractions;

namespace BRAVEBEX.Maps.Converters
{
    public class TreeItemToNameConverter : BaseMultiValueConverter
    {
        #region implemented abstract members of BaseValueConverter

        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other number of values, or a value of the wrong type at any position, skips the
            // lookup and returns an empty string. Whatever TryGetName returns is passed on
            // unchanged.
            if (values.Length == 3)
            {
                if (values[0] is IVectorDatasetManager vectorManager)
                {
                    if (values[1] is ITreeVM tree)
                    {
                        if(values[2] is ITreeItemVM treeItem)
                        {
                            return vectorManager.TryGetName(tree, treeItem);
                        }
                    }
                }
            }

            return "";
        }
        #endregion
    }
}
