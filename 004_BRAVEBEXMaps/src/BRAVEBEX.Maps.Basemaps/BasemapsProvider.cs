/*
 * Builds the catalog of selectable basemaps from two sources. The first is a fixed list of named
 * online ArcGIS styles. The second is offline tile packages: a bundled default package plus each
 * file in the workspace folder that matches its search pattern. BasemapsProvider puts the online
 * entries first and turns online descriptors into Basemap objects; offline layers are built
 * elsewhere from the descriptor's Source path.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO.Abstractions;
using System.Linq;
using Esri.ArcGISRuntime.Mapping;
using BRAVEBEX.Definitions.Workspace;
using BRAVEBEX.Maps.Basemaps;

namespace BRAVEBEX.Maps.Basemaps
{
    internal class ArcGISBasemapsProvider : IBasemapsProvider
    {
        /// <summary>
        /// This name is both the display name and the key CreateBasemap matches, and it is not
        /// localized like the other entries.
        /// </summary>
        private const string NovaMap = "Nova Map";
        /// <summary>
        /// Always returns six entries, plus a seventh when SwarmingFeature is enabled. Source is
        /// left empty because CreateBasemap chooses the style by name alone.
        /// </summary>
        public IReadOnlyCollection<BasemapDescriptor> GetBasemapDescriptors()
        {
            var wktModels = new List<BasemapDescriptor>();
            wktModels.Add(new BasemapDescriptor(BRAVEBEX.Definitions.Localization.Language.BasemapManager_WorldImagery, "online", ""));
            wktModels.Add(new BasemapDescriptor(BRAVEBEX.Definitions.Localization.Language.BasemapManager_WorldImageryWithLabels, "online", ""));
            wktModels.Add(new BasemapDescriptor(BRAVEBEX.Definitions.Localization.Language.BasemapManager_WorldStreets, "online", ""));
            wktModels.Add(new BasemapDescriptor(BRAVEBEX.Definitions.Localization.Language.BasemapManager_TerrainWithLabels, "online", ""));
            wktModels.Add(new BasemapDescriptor(BRAVEBEX.Definitions.Localization.Language.BasemapManager_Topographic, "online", ""));
            wktModels.Add(new BasemapDescriptor(BRAVEBEX.Definitions.Localization.Language.BasemapManager_OpenStreetMap, "online", ""));
            if (BRAVEBEX.Definitions.FeatureSwitcher.Feature<BRAVEBEX.Definitions.FeatureSwitcher.SwarmingFeature>.Is().Enabled)
            {
                wktModels.Add(new BasemapDescriptor(NovaMap, "online", ""));
            }
            return wktModels;
        }

        /// <summary>
        /// Compares Name with the same localized strings used in the listing. Any name that matches
        /// none of them, including an offline descriptor's name, falls back to
        /// ArcGISImageryStandard.
        /// </summary>
        public Basemap CreateBasemap(BasemapDescriptor basemapDescriptor)
        {
            if (basemapDescriptor.Name == BRAVEBEX.Definitions.Localization.Language.BasemapManager_WorldImagery)
                return new Basemap(BasemapStyle.ArcGISImageryStandard);
            if (basemapDescriptor.Name == BRAVEBEX.Definitions.Localization.Language.BasemapManager_WorldStreets)
                return new Basemap(BasemapStyle.ArcGISStreets);
            if (basemapDescriptor.Name == BRAVEBEX.Definitions.Localization.Language.BasemapManager_WorldImageryWithLabels)
                return new Basemap(BasemapStyle.ArcGISImagery);
            if (basemapDescriptor.Name == BRAVEBEX.Definitions.Localization.Language.BasemapManager_TerrainWithLabels)
                return new Basemap(BasemapStyle.ArcGISTerrain);
            if (basemapDescriptor.Name == BRAVEBEX.Definitions.Localization.Language.BasemapManager_Topographic)
                return new Basemap(BasemapStyle.ArcGISTopographic);
            if (basemapDescriptor.Name == BRAVEBEX.Definitions.Localization.Language.BasemapManager_OpenStreetMap)
                return new Basemap(BasemapStyle.OSMStreetsRelief);
            if (basemapDescriptor.Name == NovaMap)
                return new Basemap(BasemapStyle.ArcGISNova);
            else
                return new Basemap(BasemapStyle.ArcGISImageryStandard);
        }
    }

    internal class OfflineBasemapsProvider
    {
        private readonly IFileSystem _fileSystem;
        private readonly string _directoryPath;
        private readonly string _searchPattern;

        /// <summary>
        /// The name "Default" is what BasemapManager looks up for its fallback and for the bottom
        /// offline layer. The package is expected in the application's base directory, and every
        /// call returns this same instance.
        /// </summary>
        public readonly BasemapDescriptor DefaultBasemapDescriptor = new BasemapDescriptor()
        {
            Name = "Default",
            Status = "offline",
            Source = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DefaultOfflineMap.tpk")
        };
        /// <summary>
        /// This value must equal the "offline" literal that BasemapManager compares Status against.
        /// </summary>
        string _statusDescription = "offline";

        public OfflineBasemapsProvider(IFileSystem fileSystem, MapsWorkspace mapsWorkspace)
        {
            _fileSystem = fileSystem;
            _directoryPath = mapsWorkspace.Path;
            _searchPattern = mapsWorkspace.SearchPattern;
        }

        /// <summary>
        /// The default entry comes first, then one entry per matching file named after the file
        /// without its extension. A file such as "Area1_Labels.tpk" is listed as its own entry and
        /// also serves as the label layer for "Area1".
        /// </summary>
        public IReadOnlyCollection<BasemapDescriptor> GetBasemapDescriptors()
        {
            var wktModels = new List<BasemapDescriptor>();
            wktModels.Add(DefaultBasemapDescriptor);
            var filePaths = _fileSystem.Directory.GetFiles(_directoryPath, _searchPattern);
            foreach (var filePath in filePaths)
            {
                string name = System.IO.Path.GetFileNameWithoutExtension(filePath);

                wktModels.Add(new BasemapDescriptor()
                {
                    Source = filePath,
                    Name = name,
                    Status = _statusDescription
                });
            }
            return wktModels;
        }
    }

    internal class BasemapsProvider
    {
        private readonly ArcGISBasemapsProvider _onlineBasemapsProvider;
        private readonly OfflineBasemapsProvider _offlineBasemapsProvider;

        public BasemapsProvider(IFileSystem fileSystem, MapsWorkspace mapsWorkspace)
        {
            _onlineBasemapsProvider = new ArcGISBasemapsProvider();
            _offlineBasemapsProvider = new OfflineBasemapsProvider(fileSystem, mapsWorkspace);
        }

        /// <summary>
        /// Returns the online entries followed by the offline ones, copied into an immutable array.
        /// </summary>
        public IReadOnlyCollection<BasemapDescriptor> GetBasemapDescriptors()
        {
            var onlineBasemaps = _onlineBasemapsProvider.GetBasemapDescriptors();
            var offlineBasemapes = _offlineBasemapsProvider.GetBasemapDescriptors();
            return onlineBasemaps.Concat(offlineBasemapes).ToImmutableArray();
        }

        /// <summary>
        /// Only online descriptors go through here; offline layers come from the descriptor's
        /// Source path.
        /// </summary>
        public Basemap CreateOnlineBasemap(BasemapDescriptor basemapDescriptor)
        {
            return _onlineBasemapsProvider.CreateBasemap(basemapDescriptor);
        }
    }
}
