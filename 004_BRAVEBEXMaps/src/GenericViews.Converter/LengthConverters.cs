using System.Globalization;

namespace GenericViews.Converter
{
    /// <summary>Whole metres as text, e.g. "452 m".</summary>
    public static class LengthInMeterOrFeetIntToStringConverter
    {
        public static string Convert(int meters) => meters.ToString(CultureInfo.CurrentCulture) + " m";
    }

    /// <summary>A length in metres as text in m below one kilometre, in km above, e.g. "850 m", "1.25 km".</summary>
    public static class LengthMeterMeterKilometerFeetMilesToStringConverter
    {
        public static string Convert(double meters)
        {
            if (meters < 1000)
            {
                return meters.ToString("0.#", CultureInfo.CurrentCulture) + " m";
            }
            return (meters / 1000).ToString("0.##", CultureInfo.CurrentCulture) + " km";
        }
    }
}
