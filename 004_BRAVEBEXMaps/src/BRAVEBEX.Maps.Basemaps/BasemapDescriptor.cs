/*
 * Holds a basemap's name, source, status and description as strings that default to empty rather
 * than null and can be set only at construction or in an initializer; ToString returns the name,
 * so a list shows it directly.
 */
namespace BRAVEBEX.Maps.Basemaps
{
    internal record BasemapDescriptor
    {
        private readonly string name = "";
        private readonly string source = "";   //file, service address or embedded
        private readonly string status = "";   // planet map url or local drive
        private readonly string description = "";  // planet map description only
        public BasemapDescriptor() { }

        /// <summary>
        /// Takes status before source; Description stays empty unless an initializer sets it.
        /// </summary>
        public BasemapDescriptor(string name, string status, string source)
        {
            Name = name;
            Status = status;
            Source = source;
        }

        public string Name { get => name; init => name = value; }
        public string Source { get => source; init => source = value; }
        public string Status { get => status; init => status = value; }
        public string Description { get => description; init => description = value; }

        public override string ToString() => Name;
    }
}
