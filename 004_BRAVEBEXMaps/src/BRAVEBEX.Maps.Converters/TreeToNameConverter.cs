/*
 * Resolves a tree's display name through the vector dataset manager for a two-value multi-binding.
 * The order is the manager first, then the tree.
 */
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Icons;
using System;
using System.Globalization;
using System.Windows;
using BRAVEBEX.Definitions.Tree;

namespace BRAVEBEX.Maps.Converters
{
    public class TreeToNameConverter : BaseMultiValueConverter
    {
        #region implemented abstract members of BaseValueConverter

        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // If the count is not exactly two, or either value has the wrong type, GetName is not
            // called and the bound text becomes empty.
            if (values.Length == 2)
            {
                if (values[0] is IVectorDatasetManager vectorManager)
                {
                    if (values[1] is ITreeVM tree)
                    {
                        return vectorManager.GetName(tree);
                    }
                }
            }

            return "";
        }
        #endregion
    }
}
