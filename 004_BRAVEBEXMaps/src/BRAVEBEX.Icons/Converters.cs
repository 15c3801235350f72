/*
 * Base classes for WPF converters that are also markup extensions. ProvideValue returns the
 * converter itself, so XAML can use it inline without declaring a resource. ConvertBack throws
 * NotSupportedException unless a subclass overrides it.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace BRAVEBEX.Icons
{
    /// <summary>Base of one-way value converters; usable directly as a XAML markup extension.</summary>
    public abstract class BaseSingleValueConverter : MarkupExtension, IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException(GetType().Name + " converts one way only.");

        /// <summary>
        /// Each inline use in XAML creates its own instance, and that instance becomes the
        /// binding's converter.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }

    /// <summary>Base of one-way multi-value converters; usable directly as a XAML markup extension.</summary>
    public abstract class BaseMultiValueConverter : MarkupExtension, IMultiValueConverter
    {
        public abstract object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

        public virtual object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException(GetType().Name + " converts one way only.");

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
