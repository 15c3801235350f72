using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;

using Esri.ArcGISRuntime.Properties;

namespace Esri.ArcGISRuntime.UI
{
    /// <summary>Converts between int[] and string.</summary>
    /// <seealso cref="TypeConverter" />
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class StringToInt32ArrayConverter : TypeConverter
    {
        /// <summary>Converts the given value object to the specified type, using the arguments.</summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">A <see cref="CultureInfo"/>.  If null is passed, the current culture is assumed.</param>
        /// <param name="value">The <see cref="Object"/> to convert.</param>
        /// <param name="destinationType">The <see cref="Type"/> to convert the <paramref name="value"/> parameter to.  </param>
        /// <returns>An <see cref="Object"/> that represents the converted value.</returns>
        /// <exception cref="NotSupportedException">The conversion cannot be performed.</exception>
        public override Object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
        {
            // A null value converts to null for any destination type, before the destination type
            // is checked.
            if (value == null)
            {
                return null;
            }

            // Only an int[] can become a string here; a string asked to become an int[] is handed
            // to ConvertFrom below.
            var intArray = value as Int32[];
            if (intArray != null && destinationType == typeof(String))
            {
                var result = new StringBuilder();
                foreach (int i in intArray)
                {
                    // The comma goes only between items, so {1, 2, 3} gives "1,2,3" and an empty
                    // array gives an empty string.
                    if (result.Length > 0)
                    {
                        result.Append(',');
                    }

                    // The culture argument is not used when formatting the numbers.
                    result.Append(i);
                }

                return result.ToString();
            }
            
            if (value is String && destinationType == typeof(Int32[]))
            {
                return ConvertFrom(context, culture, value);
            }

            throw new NotSupportedException(Resources.GetString(Properties.ResourceKeys.StringToInt32ArrayConverter_ItemNeeded));
        }

        /// <summary>Converts the given value object to the type of this converter, using the specified context and culture information.</summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">The <see cref="CultureInfo"/> to use as the current culture.</param>
        /// <param name="value">The <see cref="Object"/> that is to be converted.</param>
        /// <returns>An <see cref="Object"/> that represents the converted value.</returns>
        /// <exception cref="NotSupportedException">The conversion cannot be performed.</exception>
        public override Object ConvertFrom(
            ITypeDescriptorContext context, CultureInfo culture, Object value)
        {
            if (value == null)
            {
                return null;
            }

            var str = value as String;
            if (str != null)
            {
                // parse out numbers separated by commas
                var strings = str.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Int32.Parse throws FormatException for a non-numeric item and OverflowException
                // outside the Int32 range. Empty entries were already dropped, so "1,,2" gives {1,
                // 2}.
                var intList = new List<int>();
                foreach (string item in strings)
                {
                    intList.Add(Int32.Parse(item));
                }
                
                // An empty string, or one holding only commas, yields null rather than an empty
                // array. An empty array therefore comes back as null after a round trip through a
                // string.
                if (intList.Count == 0)
                {
                    return null;
                }
                
                return intList.ToArray();
            }
            
            // An int[] source is returned in its comma-separated string form.
            if (value is Int32[])
            {
                return ConvertTo(context, culture, value, typeof(String));
            }

            throw new NotSupportedException(String.Format(Resources.GetString(Properties.ResourceKeys.StringToInt32ArrayConverter_SourceTypeNotSupported), typeof(Int32[])));
        }

        /// <summary>Returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.</summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="destinationType">	A <see cref="Type"/> that represents the type you want to convert to.</param>
        /// <returns>True if this converter can perform the conversion; otherwise, false.</returns>
        public override Boolean CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(Int32[]) || destinationType == typeof(String);
        }

        /// <summary>Returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.</summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="sourceType">A <see cref="Type"/> that represents the type you want to convert from.</param>
        /// <returns>True if this converter can perform the conversion; otherwise, false.</returns>
        public override Boolean CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(String) || sourceType == typeof(Int32[]);
        }
    }
}
