/*
 * Finds a country's ISO code for a WGS84 coordinate without a network call. It opens a world
 * countries shapefile from the application's base directory and queries it with the point. The ISO
 * attribute of the first matching feature is returned. GetCountryIsoOffline reopens the shapefile
 * on every call and returns null when no feature matches or the attribute is null. The other
 * attribute readers follow the same null-returning pattern for their own fields.
 */
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using BRAVEBEX.Maps.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BRAVEBEX.Maps.Geocoder
{
    public class Geocoder : IGeocoder
    {
        public async Task<string> GetCountryIsoOffline(double latitude, double longitude)
        {
            var featureTable = await LoadWorldCountriesShapefile();
            MapPoint mapPoint = new MapPoint(longitude, latitude, SpatialReferences.Wgs84);
            var geocodeResult = await ReverseGeocodeOffline(mapPoint, featureTable);

            return GetIso(geocodeResult);
        }

        private async Task<ShapefileFeatureTable> LoadWorldCountriesShapefile()
        {
            // The path is built from the application base directory with backslash separators, and
            // the table is opened afresh for every lookup.
            return await ShapefileFeatureTable.OpenAsync($@"{AppDomain.CurrentDomain.BaseDirectory}\Geocoder\WorldCountries.shp");
        }

        private async Task<Feature> ReverseGeocodeOffline(MapPoint point, ShapefileFeatureTable featureTable)
        {
            // Set up the query
            QueryParameters parameters = new QueryParameters { Geometry = point };
            // Get the search result and return its first feature
            FeatureQueryResult findResult = await featureTable.QueryFeaturesAsync(parameters);
            // A point on a shared border can match several countries and only the first one
            // returned is used; a point inside no polygon, such as open sea, gives null.
            return findResult.FirstOrDefault();
        }

        private string GetFID(Feature feature)
        {

            return feature.Attributes["FID"]?.ToString();
        }

        private string GetCountry(Feature feature)
        {

            return feature.Attributes["COUNTRY"]?.ToString();
        }

        private string GetIso(Feature feature)
        {
            if (feature == null)
            {
                return null;
            }

            var iso = feature.Attributes["ISO"];
            if (iso == null)
            {
                return null;
            }

            return iso.ToString();
        }

        private string GetCountryAff(Feature feature)
        {
            if (feature == null)
            {
                return null;
            }

            var countryAff = feature.Attributes["COUNTRYAFF"];
            if (countryAff == null)
            {
                return null;
            }

            return countryAff.ToString();
        }
        private string GetAffIso(Feature feature)
        {
            if (feature == null)
            {
                return null;
            }

            var affIso = feature.Attributes["AFF_ISO"];
            if (affIso == null)
            {
                return null;
            }

            return affIso.ToString();
        }
        private string GetShapeLeng(Feature feature)
        {
            if (feature == null)
            {
                return null;
            }

            // Numeric attribute values become text through ToString, which formats with the
            // current culture.
            var shapeLen = feature.Attributes["SHAPE_Leng"];
            if (shapeLen == null)
            {
                return null;
            }

            return shapeLen.ToString();
        }

        private string GetShapeArea(Feature feature)
        {
            if (feature == null)
            {
                return null;
            }

            var shapeArea = feature.Attributes["SHAPE_Area"];
            if (shapeArea == null)
            {
                return null;
            }

            return shapeArea.ToString();
        }
    }
}
