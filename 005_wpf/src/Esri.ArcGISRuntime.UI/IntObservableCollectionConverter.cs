using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;

namespace Esri.ArcGISRuntime.UI
{
    /// <summary>Converts between string and ObservableCollection of ints.</summary>
    /// <seealso cref="TypeConverter" />
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class IntObservableCollectionConverter : TypeConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntObservableCollectionConverter"/> class.
        /// </summary>
        public IntObservableCollectionConverter()
            : base()
        {
        }

        /// <summary>
        /// Returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="sourceType">A <see cref="Type"/> that represents the type you want to convert from.</param>
        /// <returns>True if this converter can perform the conversion; otherwise, false.</returns>
        public override Boolean CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // A string collection is joined with commas and then parsed like a single string.
            return sourceType == typeof(string) ||
                   sourceType == typeof(ObservableCollection<string>);
        }

        /// <summary>
        /// Returns whether this converter can convert the object to the specified type, using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="destinationType">A <see cref="Type"/> that represents the type you want to convert to.</param>
        /// <returns>True if this converter can perform the conversion; otherwise, false.</returns>
        public override Boolean CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) ||
                   destinationType == typeof(ObservableCollection<int>) ||
                   base.CanConvertTo(context, destinationType);
        }

        /// <summary>Converts the given value object to the type of this converter, using the specified context and culture information.</summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">The <see cref="CultureInfo"/> to use as the current culture.</param>
        /// <param name="value">The <see cref="Object"/> to convert.</param>
        /// <returns>An <see cref="Object"/> that represents the converted value.</returns>
        public override Object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
        {
            // A value that is neither a string nor a string collection becomes null, and so the
            // result is null.
            return ConvertFromStringInternal(value is ObservableCollection<string> strings ? String.Join(",", strings) : value as String);
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">A <see cref="CultureInfo"/>.  If null is passed, the current culture is assumed.</param>
        /// <param name="value">The <see cref="Object"/> to convert.</param>
        /// <param name="destinationType">The <see cref="Type"/> to convert the value parameter to.</param>
        /// <returns>An <see cref="Object"/> that represents the converted value.</returns>
        public override Object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException(nameof(destinationType), Properties.Resources.GetString(Properties.ResourceKeys.IntObservableCollectionConverter_DestTypeNull));
            }

            // Only int collections are converted to string here; every other value goes to the
            // base converter.
            if (destinationType == typeof(String) && value is ObservableCollection<int>)
            {
                return ConvertToStringInternal(value);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Entries that fail to parse are dropped, including empty, overflowing and non-numeric
        /// ones. For example, "1, 2,x,,3" gives [1, 2, 3], since surrounding whitespace is allowed.
        /// An empty string gives an empty collection, and only null gives null. Parsing uses the
        /// current culture, not the culture argument.
        /// </summary>
        private Object ConvertFromStringInternal(String text)
        {
            if (text == null)
            {
                return null;
            }

            var splits = text.Split(',');
            var returnValue = new ObservableCollection<int>();
            foreach (var split in splits)
            {
                int value;
                if (Int32.TryParse(split, out value))
                {
                    returnValue.Add(value);
                }
            }

            return returnValue;
        }

        private String ConvertToStringInternal(Object value)
        {
            if (value is ObservableCollection<int>)
            {
                // For example, [1, 2, 3] becomes "1,2,3", and an empty collection becomes an empty
                // string.
                return String.Join(",", (ObservableCollection<int>)value);
            }

            throw new NotSupportedException();
        }
    }
}
