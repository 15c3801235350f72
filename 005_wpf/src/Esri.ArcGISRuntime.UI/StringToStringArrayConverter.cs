using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;

using Esri.ArcGISRuntime.Properties;

namespace Esri.ArcGISRuntime.UI
{
    /// <summary>Converts between strings and string arrays.</summary>
    /// <seealso cref="TypeConverter" />
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class StringToStringArrayConverter : TypeConverter
    {
        /// <summary>Converts the given value object to the type of this converter, using the arguments.</summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">The <see cref="CultureInfo"/> to use as the current culture.</param>
        /// <param name="value">The <see cref="Object"/> that is to be converted.</param>
        /// <returns>An <see cref="Object"/> that represents the converted value.</returns>
        /// <exception cref="NotSupportedException">Conversion is not supported.</exception>
        public override Object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
        {
            if (value == null)
            {
                return null;
            }

            var str = value as String;
            if (str != null)
            {
                // split on commas and return an array of the trimmed parts
                var strings = str.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var stringList = new List<String>();
                foreach (var s in strings)
                {
                    // Each part is trimmed before "&#44;" is turned back into a comma, so spaces
                    // next to an escaped comma are kept: "a , b&#44; c" gives "a" and "b, c".
                    stringList.Add(s.Trim().Replace("&#44;", ","));
                }
                
                // An empty string, or one made only of commas, gives null rather than an empty
                // array. A part made only of spaces survives the split and becomes an empty entry.
                if (stringList.Count == 0)
                {
                    return null;
                }
                
                return stringList.ToArray();
            }
            
            // An array passed in here is joined into one string, so this path returns a String,
            // not an array.
            if (value is String[])
            {
                return ConvertTo(context, culture, value, typeof(String));
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified arguments.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">A <see cref="CultureInfo"/>.  If null is passed, the current culture is assumed.</param>
        /// <param name="value">The <see cref="System.Object"/> to convert.</param>
        /// <param name="destinationType">The <see cref="Type"/> to convert the value parameter to.</param>
        /// <returns>An <see cref="Object"/> that represents the converted value.</returns>
        public override Object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
        {
            if (value == null)
            {
                return null;
            }

            var strArr = value as String[];
            if (strArr != null && destinationType == typeof(String))
            {
                var result = new StringBuilder();
                foreach (var str in strArr)
                {
                    // The separator goes only between items, so a one-item array has no comma.
                    if (result.Length > 0)
                    {
                        result.Append(',');
                    }

                    // Commas inside an item are escaped so that ConvertFrom splits only on
                    // separators. A null item adds nothing, and empty items are dropped on the way
                    // back: ["a", null, "b"] becomes "a,,b" and then ["a", "b"].
                    result.Append(str?.Replace(",", "&#44;"));
                }

                return result.ToString();
            }
            
            if (value is String && destinationType == typeof(String[]))
            {
                // Converting a string to an array reuses the split in ConvertFrom, including its
                // null result for empty input.
                return ConvertFrom(context, culture, value);
            }

            // Any other pair of value and target type is rejected, including an array to an array.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="destinationType">A <see cref="Type"/> that represents the type you want to convert to.</param>
        /// <returns>True if this converter can perform the conversion; otherwise, false.</returns>
        public override Boolean CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(String[]) || destinationType == typeof(String);
        }

        /// <summary>
        /// Returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="sourceType">A <see cref="Type"/> that represents the type you want to convert from.</param>
        /// <returns>True if this converter can perform the conversion; otherwise, false.</returns>
        public override Boolean CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(String) || sourceType == typeof(String[]);
        }
    }
}
