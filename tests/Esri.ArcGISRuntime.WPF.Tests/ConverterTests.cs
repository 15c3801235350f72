/*
 * Exercises three converters that turn a comma-separated string into a list or array and back.
 * They differ in how they treat bad items, so the tests pin how each one handles empty entries,
 * non-numbers and unsupported input types.
 */
using System;
using System.Collections.ObjectModel;
using Esri.ArcGISRuntime.UI;
using Xunit;

namespace Esri.ArcGISRuntime.WPF.Tests;

// The XAML text converters of 005: a comma-separated string to a list and back.
public class ConverterTests
{
    [Fact]
    public void IntCollectionReadsTheNumbersAndWritesThemBack()
    {
        var converter = new IntObservableCollectionConverter();

        // "1, 2,x,,3" gives 1, 2, 3: spaces are trimmed, and both the non-number x and the empty
        // entry are skipped silently.
        var numbers = (ObservableCollection<int>)converter.ConvertFrom(null, null, "1, 2,x,,3");

        Assert.Equal(new[] { 1, 2, 3 }, numbers);
        // Writing back joins the items with bare commas, so the spaces from the input are not
        // kept.
        Assert.Equal("1,2,3", converter.ConvertTo(null, null, numbers, typeof(string)));
        Assert.Equal("destinationType", Assert.Throws<ArgumentNullException>(() => converter.ConvertTo(null, null, numbers, null)).ParamName);
    }

    [Fact]
    public void Int32ArrayReadsAndWritesCommaSeparatedNumbers()
    {
        var converter = new StringToInt32ArrayConverter();

        // Empty entries are skipped here too, but unlike the collection converter, a non-number
        // throws (see the next test).
        Assert.Equal(new[] { 4, 5 }, converter.ConvertFrom(null, null, "4,,5"));
        Assert.Equal("4,5", converter.ConvertTo(null, null, new[] { 4, 5 }, typeof(string)));
        Assert.Equal(new[] { 6 }, converter.ConvertTo(null, null, "6", typeof(int[])));
        // A string with no items gives null, not an empty array.
        Assert.Null(converter.ConvertFrom(null, null, ","));
    }

    [Fact]
    public void Int32ArrayRefusesWhatIsNeitherTextNorNumbers()
    {
        var converter = new StringToInt32ArrayConverter();

        Assert.Throws<FormatException>(() => converter.ConvertFrom(null, null, "4,x"));
        Assert.Throws<NotSupportedException>(() => converter.ConvertFrom(null, null, 1.5));
        Assert.Throws<NotSupportedException>(() => converter.ConvertTo(null, null, 1.5, typeof(string)));
    }

    [Fact]
    public void StringArrayTrimsItemsAndUnescapesCommas()
    {
        var converter = new StringToStringArrayConverter();

        // Items are trimmed, &#44; turns back into a comma inside an item, and the empty entry
        // after the trailing comma is dropped.
        Assert.Equal(new[] { "a", "b,c" }, converter.ConvertFrom(null, null, " a , b&#44;c ,"));
        Assert.Equal("a,b", converter.ConvertTo(null, null, new[] { "a", "b" }, typeof(string)));
        Assert.Null(converter.ConvertFrom(null, null, ","));
        Assert.Throws<NotSupportedException>(() => converter.ConvertFrom(null, null, 42));
    }
}
