/*
 * Loads shapefiles and KML files into tree view models and opens each file twice, once for a 2D
 * map layer and once for a 3D scene layer. Each tree item is mapped to its pair of features or KML
 * nodes, so one tree action can drive both views. AddDataset builds the tree and fills the item
 * dictionaries, registers the layer pair with the operational layers service, and records the
 * tree-to-layers mapping. The handlers subscribed in the constructor use those dictionaries to
 * apply selection, opacity and check state to both layers. The extent, geometry and name queries
 * read only the map copies, and RemoveDataset drops the item mappings and the layer pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Ogc;
using GenericViews.Tree;
using log4net;
using Prism.Events;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Definitions.Localization;
using BRAVEBEX.Definitions.Tree;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.Extensions;
using BRAVEBEX.Maps.Geometries;
using BRAVEBEX.Maps.MapManagement.Interface;
using BRAVEBEX.Missions.Elements;

namespace BRAVEBEX.Maps.VectorFeatureNS
	{
	/// <summary>
	/// Serves as the central hub for managing vector datasets within the application, 
	/// providing methods for adding, removing, and manipulating vector data.
	/// It handles the conversion of shapefiles and KML files into operational layers that can be visualized on both 2D and 3D maps.
	/// Through its interaction with MapOperationalLayersService, it ensures seamless integration of these datasets into managed layers collections, 
	/// facilitating their display and operational use within the GIS environment.
	/// Additionally, it utilizes PubSubEvents for dynamic handling of user interactions with vector data,
	/// such as item selection and visibility toggling.
	/// </summary>
	internal sealed class VectorDatasetManager : IVectorDatasetManager
		{
		/// <summary>
		/// Subscribes once for the manager's lifetime, so every selection, opacity and check event
		/// published through the aggregator reaches these handlers; each handler ignores trees that
		/// are not keys in _treeToLayers.
		/// </summary>
		public VectorDatasetManager(IMapOperationalLayersService mapOperationalLayersService,
			IEventAggregator eventAggregator)
			{
			_mapOperationalLayersService = mapOperationalLayersService;
			_eventAggregator = eventAggregator;
			_eventAggregator.GetEvent<ItemSelected>().Subscribe(OnItemSelected);
			_eventAggregator.GetEvent<OpacityChanged>().Subscribe(OnOpacityChanged);
			_eventAggregator.GetEvent<ItemCheckStateChanged>().Subscribe(OnItemCheckStateChanged);
			}

		/// <summary>
		/// Applies a tree item's check state to both views: feature items through per-feature
		/// visibility on each FeatureLayer, KML items by setting IsVisible on both nodes. Any
		/// CollectionVisibility value other than On or Off leaves visibility unchanged.
		/// </summary>
		private void OnItemCheckStateChanged((ITreeVM treeVM, ITreeItemVM treeItemVM) tuple)
			{
			if (tuple.treeItemVM is not TreeItemVM item) return;

			// The tree must have been registered by AddDataset; otherwise nothing happens, not
			// even for KML items.
			if (_treeToLayers.TryGetValue(tuple.treeVM, out Layers? layers))
				{
				if (_treeItemToFeatureNode.TryGetValue(item, out Features? feature))
					{
					// Per-feature visibility exists only on FeatureLayer, so a KML dataset skips
					// this branch and is handled by the KML lookup below.
					if(layers.MapLayer is FeatureLayer flMap)
					  {
						  if (item.IsChecked == CollectionVisibility.On)
							{
							flMap.SetFeatureVisible(feature.ForMap, true);
							}
						  else if (item.IsChecked == CollectionVisibility.Off)
							{
							flMap.SetFeatureVisible(feature.ForMap, false);
							}
					  }

					if (layers.SceneLayer is FeatureLayer flScene)
					{
						if (item.IsChecked == CollectionVisibility.On)
						{
							flScene.SetFeatureVisible(feature.ForScene, true);
						}
						else if (item.IsChecked == CollectionVisibility.Off)
						{
							flScene.SetFeatureVisible(feature.ForScene, false);
						}
					}
				}
				if (_treeItemToKmlNode.TryGetValue(item, out KmlNodes? kmls))
					{
						if (item.IsChecked == CollectionVisibility.On)
						{
							kmls!.ForMap.IsVisible = true;
							kmls!.ForScene!.IsVisible  = true;
						}
						else if (item.IsChecked == CollectionVisibility.Off)
						{
							kmls!.ForMap.IsVisible = false;
							kmls!.ForScene!.IsVisible  = false;
						}
				}
			}
			}

		/// <summary>
		/// Copies the tree's opacity to both layers so that the map and the scene stay in step.
		/// </summary>
		private void OnOpacityChanged(ITreeVM tree)
			{
			if (tree is not TreeVM treeVM) return;

			if (_treeToLayers.TryGetValue(tree, out Layers? layers))
				{
				layers.MapLayer.Opacity = treeVM.Opacity;
				layers.SceneLayer.Opacity = treeVM.Opacity;
				}
			}

		/// <summary>
		/// A null item clears the selection in both feature layers, and a TreeItemVM selects its
		/// feature in both. KML items have no entry in the feature dictionary, so selecting one
		/// changes nothing here.
		/// </summary>
		private void OnItemSelected((ITreeVM treeVM, ITreeItemVM treeItemVM) tuple)
			{
			// Null is let through because it means deselection; only non-null items of another
			// type return early.
			if (tuple.treeItemVM is not null
			    && tuple.treeItemVM is not TreeItemVM) return;
			
			TreeItemVM? treeItem = tuple.treeItemVM as TreeItemVM;

			if (!_treeToLayers.TryGetValue(tuple.treeVM, out Layers? layers)) return;

            if (treeItem is null)
                {
                if (layers.MapLayer is FeatureLayer flMap) flMap.ClearSelection();
                if (layers.SceneLayer is FeatureLayer flScene) flScene.ClearSelection();
                }
            else
                {
				if (_treeItemToFeatureNode.TryGetValue(treeItem, out Features? features))
					{
					if (layers.MapLayer is FeatureLayer flMap) flMap.SelectFeature(features.ForMap);
					if (layers.SceneLayer is FeatureLayer flScene) flScene.SelectFeature(features.ForScene);
					}
				}
			}

		/// <summary>
		/// GeoView will govern your viewpoint when this one returns non-null
		/// </summary>
		public GeoPosition? GetViewpoint(ITreeItemVM treeItem)
			{
			return null;
			}

		/// <summary>
		/// Reads the map copy only. The cast throws InvalidCastException for items that are not
		/// TreeItemVM. A KML node with a null or empty extent gives null, and a feature gives its
		/// geometry's envelope.
		/// </summary>
		public GeoExtent? GetExtent(ITreeItemVM treeItem)
			{
			if (_treeItemToKmlNode.TryGetValue((TreeItemVM)treeItem, out KmlNodes? kmlNodes))
				{
				if (kmlNodes.ForMap.Extent is not null && !kmlNodes.ForMap.Extent.IsEmpty)
					{
					return kmlNodes.ForMap.Extent.ToGeoExtent();
					}
				}
			else if (_treeItemToFeatureNode.TryGetValue((TreeItemVM)treeItem, out Features? features))
				{
				if (features.ForMap.Geometry is not null)
					{
					Geometry? featureGeometry = features.ForMap.Geometry;
					if(featureGeometry is null) return null;
					
					Envelope? geometryExtent = featureGeometry.Extent;
					return geometryExtent?.ToGeoExtent();
					}
				}

			return null;
			}

		/// <summary>
		/// A KML item counts only when its map node's runtime type is exactly KmlPlacemark, so
		/// containers return false. A feature counts when its envelope has nonzero width or height:
		/// a single point has width 0 and height 0 and gives false, while a line from (0,0) to
		/// (5,0) has width 5 and gives true.
		/// </summary>
		public bool HasGeometry(ITreeItemVM treeItem)
			{
			if (_treeItemToKmlNode.TryGetValue((TreeItemVM)treeItem, out KmlNodes? kmlNodes))
				{
				return kmlNodes.ForMap.GetType().Equals(typeof(KmlPlacemark));
				}

			if (_treeItemToFeatureNode.TryGetValue((TreeItemVM)treeItem, out Features? features))
				{
				Envelope? extent = features.ForMap.Geometry?.Extent;

				if (extent is not null)
					{
					return extent.Width > 0 || extent.Height > 0;
					}
				}
			return false;
			}

		/// <summary>
		/// Converts an item into GeoNodes clipped to maxExtent. A KML item contributes every
		/// placemark in its subtree, the item itself included; a feature item contributes its own
		/// geometry, named through TryGetName. Only the map copies are read.
		/// </summary>
		public async Task<Result<GeoNode[]>> GetGeometryNodes(ITreeVM dataset, ITreeItemVM itreeItem, Geo.Envelope maxExtent)
			{

			if (itreeItem is not TreeItemVM item)
				{
				return Result.Fail<GeoNode[]>("Invalid type");
				}
			var list = new List<GeoNode>();
			// Converted once and reused for every clip below.
			var maxEsriEnvelope = maxExtent.ToEsriEnvelope();

			// An item is looked up as KML first; only when it is not a KML item is it treated as a
			// shapefile feature.
			if (_treeItemToKmlNode.ContainsKey(item))
				{
				// Handle KML nodes
				var placemarks = new List<KmlPlacemark>();
				if (_treeItemToKmlNode.TryGetValue(item, out KmlNodes? kmlNodes))
					{
					placemarks.AddRange(GetPlacemarkNodesRecursively(kmlNodes.ForMap));
					}

				foreach (var placemark in placemarks)
					{
					list.AddRange(CreateGeoNodeFromKmlNode(placemark, maxEsriEnvelope));
					}
				}
			else if (_treeItemToFeatureNode.ContainsKey(item))
				{
				// Handle shapefile-derived nodes
				if (_treeItemToFeatureNode.TryGetValue(item, out Features? features))
					{
					string featureName = TryGetName(dataset, itreeItem);
					list.AddRange(CreateGeoNodeFromFeature(features.ForMap, featureName, maxEsriEnvelope));
					}
				}

			return Result.Ok<GeoNode[]>(list.ToArray());
			}

		/// <summary>
		/// Check if a dataset with the same file path is already present
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns>The tree if already loaded, null otherwise</returns>
		private TreeVM? AlreadyLoaded(string filePath)
			{
			foreach (var pair in _treeToLayers)
				{
				if (pair.Key is TreeVM tree)
					{
					// Dataset trees carry their file path as Name, so duplicates are detected by
					// an ordinal, case-sensitive string comparison; the same file spelled
					// differently loads a second time.
					if (tree.Name == filePath)
						{
						return tree;
						}
					}
				}
			return null;
			}

		/// <summary>
		/// Returns (new tree, true) on success and (existing tree, false) for an already loaded
		/// path. It returns (null, false) when the extension is neither .shp nor .kml or when the
		/// layers could not be built. Opening the file twice gives the map and the scene their own
		/// tables or datasets and their own layer instances.
		/// </summary>
		public async Task<(ITreeVM?, bool)> AddDataset(string filePath)
			{
			var existingDataset = AlreadyLoaded(filePath);
			if (existingDataset is not null)
				{
				return (existingDataset, false);
				}
			
			Layer? layerMap = null;
			Layer? layerScene = null;
			
			// Stands in until one of the loaders replaces it; if no layers get built, this tree is
			// never registered.
			TreeVM dataset = new TreeVM(_eventAggregator);

			#region Load Shapefile
			if (filePath.EndsWith(".shp", StringComparison.OrdinalIgnoreCase))
				{
				// Unlike in the KML branch, exceptions thrown while opening the shapefile are not
				// caught here and reach the caller.
				var featureTableMap = await ShapefileFeatureTable.OpenAsync (filePath);
				var featureTableScene = await ShapefileFeatureTable.OpenAsync(filePath);

				if (featureTableMap is not null && featureTableScene is not null)
					{
					var featureLayerMap = new FeatureLayer(featureTableMap);
					var featureLayerScene = new FeatureLayer(featureTableScene);

					layerMap = featureLayerMap;
					layerScene = featureLayerScene;
					// Fills _treeItemToFeatureNode before the layers are registered below.
					dataset = await CreateShapefileDataset(filePath, featureTableMap, featureTableScene);
					}
				}
			#endregion Load Shapefile
			#region Load KML
			else if (filePath.EndsWith(".kml", StringComparison.OrdinalIgnoreCase))
				{
				try
					{
					// RelativeOrAbsolute also accepts a relative path.
					Uri filePathURI = new Uri(filePath, UriKind.RelativeOrAbsolute);
					var kmlDatasetMap = new KmlDataset(filePathURI);
					await kmlDatasetMap.LoadAsync();
					var kmlDatasetScene = new KmlDataset(filePathURI);
					await kmlDatasetScene.LoadAsync();

					var kmlLayerMap = new KmlLayer(kmlDatasetMap);
					var kmlLayerScene = new KmlLayer(kmlDatasetScene);

					layerMap = kmlLayerMap;
					layerScene = kmlLayerScene;
					dataset = await CreateKmlTree(filePath, kmlDatasetMap, kmlDatasetScene);
					}
				catch (Exception ex)
					{
					log.Error($"Exception during KML loading {ex.Message}", ex);
					// Both layers are cleared so the check below returns (null, false).
					layerMap = null;
					layerScene = null;
					}
				}
			#endregion Load KML

			if (layerMap == null || layerScene == null)
				{
				return (null, false);
				}
			var layers = new Layers(layerMap, layerScene);
			_mapOperationalLayersService.AddOperationalLayer(layers.MapLayer, layers.SceneLayer);
			// Recorded only after the service accepted the layers; from here on the event handlers
			// and AlreadyLoaded can find this dataset.
			_treeToLayers.Add(dataset, layers);

			return (dataset, true);
			}



		/// <summary>
		/// Names the item after the map node, maps it to the map and scene node pair, attaches it
		/// to the parent and expands the parent so the new child shows.
		/// </summary>
		private TreeItemVM CreateItem(TreeItemVM parentItem, KmlNode nodeMap, KmlNode nodeScene)
			{
			TreeItemVM itemVM = new TreeItemVM(parentItem, [new Attrib("Name", NonEmptyNodeName(nodeMap.Name))]);
			_treeItemToKmlNode.Add(itemVM, new KmlNodes(nodeMap, nodeScene));
			parentItem.AddChild(itemVM);
			parentItem.IsExpanded = true;
			return itemVM;
			}

		/// <summary>
		/// Walks the map and scene node trees in parallel and depth-first, building each child's
		/// subtree before its next sibling. Children are paired by index, which relies on both
		/// datasets having been loaded from the same file. If the scene node is of a different kind
		/// than the map node, its children are not added; leaf nodes add nothing.
		/// </summary>
		public void AddChildrenToParentRecursively(TreeItemVM parentItem, KmlNode parentNodeMap, KmlNode parentNodeScene)
			{
			switch (parentNodeMap)
				{
				case KmlContainer containerMap:
					{
					switch (parentNodeScene)
							{
							case KmlContainer containerScene:
							{
								for (int i = 0; i < containerMap.ChildNodes.Count; i++)
								{
									var childNodeMap = containerMap.ChildNodes[i];
									var childNodeScene = containerScene.ChildNodes[i];
									TreeItemVM childItem = CreateItem(parentItem, childNodeMap, childNodeScene);
									AddChildrenToParentRecursively(childItem, childNodeMap, childNodeScene);
								}

								break;
							}
						}

					break;
					}
				case KmlNetworkLink networkLinkMap:
					{
					switch (parentNodeScene)
						{
						case KmlNetworkLink networkLinkScene:

							{ for (int i = 0; i < networkLinkMap.ChildNodes.Count; i++)
								{
								var childNodeMap = networkLinkMap.ChildNodes[i];
								var childNodeScene = networkLinkScene.ChildNodes[i];
								TreeItemVM childItem = CreateItem(parentItem, childNodeMap, childNodeScene);
								AddChildrenToParentRecursively(childItem, childNodeMap, childNodeScene);
								}
							}
							break;
						}
					}
					break;
				}
			}


		/// <summary>
		/// Recursively retrieves child KmlNodes from KML container and network link node.
		/// </summary>
		/// <param name="node">Represents a KML node.</param>
		/// <returns>An IEnumerable of KmlNode objects, providing lazy enumeration over the child nodes of a KML node.</returns>
		private static IEnumerable<KmlNode> GetKmlChildNodes(KmlNode node)
			{
			// A node that is neither a container nor a network link yields nothing, which ends the
			// recursion in GetPlacemarkNodesRecursively.
			KmlContainer? containerNode = node as KmlContainer;
			KmlNetworkLink? networkLinkNode = node as KmlNetworkLink;

			if (containerNode != null)
				{
				foreach (var childNode in containerNode.ChildNodes)
					{
					yield return childNode;
					}
				}

			if (networkLinkNode != null)
				{
				foreach (var childNode in networkLinkNode.ChildNodes)
					{
					yield return childNode;
					}
				}
			}

		/// <summary>
		/// Null or empty names become the localized Unnamed text; names made only of whitespace are
		/// kept as they are.
		/// </summary>
		private string NonEmptyNodeName(string? originalName)
			{
			if (string.IsNullOrEmpty(originalName))
				{
				return Language.Unnamed;
				}
			return originalName!;
			}


		private readonly IMapOperationalLayersService _mapOperationalLayersService;
		private readonly IEventAggregator _eventAggregator;
		/// <summary>
		/// Shapefile tree item to its map and scene features, taken at the same index of the two
		/// queries.
		/// </summary>
		private readonly IDictionary<TreeItemVM, Features> _treeItemToFeatureNode = new Dictionary<TreeItemVM, Features>();
		/// <summary>
		/// KML tree item to its map and scene nodes, paired by position in the two datasets.
		/// </summary>
		private readonly IDictionary<TreeItemVM, KmlNodes> _treeItemToKmlNode = new Dictionary<TreeItemVM, KmlNodes>();
		/// <summary>
		/// Each loaded tree to its layer pair; it also serves as the list of loaded datasets that
		/// AlreadyLoaded scans.
		/// </summary>
		private readonly IDictionary<ITreeVM, Layers> _treeToLayers = new Dictionary<ITreeVM, Layers>();


		/// <summary>
		/// Runs the query on a thread-pool task and builds one attribute list per feature, with one
		/// Attrib per table field in field order. Index i of the result matches feature i of the
		/// query, and CreateShapefileDataset relies on that when it pairs items with features. If
		/// the query result is null, an empty array is returned.
		/// </summary>
		private async Task<IReadOnlyList<Attrib>[]> CreateFeatureAttribs(FeatureTable featureTable, QueryParameters queryParams)
			{
			List<Attrib>[] attribs = Array.Empty<List<Attrib>>();
			await Task.Run(async () =>
			{
				var sw = System.Diagnostics.Stopwatch.StartNew();

				FeatureQueryResult? queryResult = await featureTable.QueryFeaturesAsync(queryParams);
				var features = queryResult?.ToArray();

				if (features != null)
				{
					attribs = new List<Attrib>[features.Length];

					for (int i = 0; i < features.Length; i++)
					{
						Feature feature = features[i];
						attribs[i] = new List<Attrib>();
						foreach (var field in featureTable.Fields)
						{
							// Null attribute values become "", which the field filter in
							// CreateShapefileDataset treats as absent.
							attribs[i].Add(new Attrib(field.Name, feature.GetAttributeValue(field)?.ToString() ?? ""));
						}
					}
				}
				sw.Stop();
			});
			return attribs!;
			}


		private async Task<TreeVM> CreateShapefileDataset(string filePath, FeatureTable featureTableMap, FeatureTable featureTableScene)
			{
			TreeVM result = new TreeVM(_eventAggregator)
				{
				Name = filePath
				};

			// The filter spans ±90 and ±180, the whole range of geographic coordinates, so the
			// query is meant to return every feature in the file.
			var filter = new Geo.Envelope(-90, -180, +90, +180);
			var envelope = filter.ToEsriEnvelope();
			var queryParams = new QueryParameters
				{
				Geometry = envelope,
				ReturnGeometry = true,
				};

			var attribs = await CreateFeatureAttribs(featureTableMap, queryParams);

			// A field becomes a tree column only if at least one feature has a non-empty value for
			// it. For example, a field that is empty on all three features is dropped, and a field
			// with a value on one feature is kept. The break only leaves the inner loop, so the
			// remaining features are still scanned.
			foreach (var field in featureTableMap.Fields)
				{
				bool shouldBeRemoved = true;
				for (int i = 0; i < attribs.Length; i++)
					{
					foreach (var attrib in attribs[i])
						{
						if (attrib.Name == field.Name && !string.IsNullOrEmpty(attrib.Value))
							{
							shouldBeRemoved = false;
							break;
							}
						}
					}

				if (!shouldBeRemoved)
					{
					result.ItemAttributeNames.Add(field.Name);
					}
				}

			// Both tables are queried again with the same parameters; pairing by index assumes
			// that these queries and the attribute query return the features in the same order.
			FeatureQueryResult? queryResultMap = await featureTableMap.QueryFeaturesAsync(queryParams);
			var features = queryResultMap?.ToArray();
			FeatureQueryResult? queryResultScene = await featureTableScene.QueryFeaturesAsync(queryParams);
			var featuresScene = queryResultScene?.ToArray();

			// With no features, no items are added, but the tree is still returned with its column
			// names.
			if (features != null && featuresScene != null && attribs.Length > 0)
				{
				int n = features.Length;
				var sw = System.Diagnostics.Stopwatch.StartNew();
				for (int i = 0; i < n; i++)
					{
					Feature featureMap = features[i];
					Feature featureScene = featuresScene[i];
					TreeItemVM item = new TreeItemVM(null, attribs[i]);
					result.AddItem(item);
					_treeItemToFeatureNode[item] = new Features(featureMap, featureScene);
					}
				sw.Stop();
				}

			return result;
			}

		/// <summary>
		/// Creates one top-level item per root node, pairing map and scene roots by index, and then
		/// builds each root's subtree recursively. The only column is "Name" because each KML item
		/// carries only that attribute.
		/// </summary>
		private async Task<TreeVM> CreateKmlTree(string filePath, KmlDataset kmlDatasetMap, KmlDataset kmlDatasetScene)
			{
			TreeVM result = new TreeVM(_eventAggregator)
				{
				Name = filePath,
				ItemAttributeNames = new List<string> { "Name" },
				};
			for (int i = 0; i < kmlDatasetMap.RootNodes.Count; i++)
				{
				var childNodeMap = kmlDatasetMap.RootNodes[i];
				var childNodeScene = kmlDatasetScene.RootNodes[i];
				TreeItemVM item = new TreeItemVM(null, [new Attrib("Name", NonEmptyNodeName(childNodeMap.Name))]);
				result.AddItem(item);
				_treeItemToKmlNode[item] = new KmlNodes(childNodeMap, childNodeScene);

				AddChildrenToParentRecursively(item, childNodeMap, childNodeScene);
				}
			return result;
			}

		/// <summary>
		/// Pre-order, depth-first: a placemark is added before the placemarks below it, and the
		/// start node itself is included when it is a placemark.
		/// </summary>
		private List<KmlPlacemark> GetPlacemarkNodesRecursively(KmlNode node)
			{
			var placemarkNodes = new List<KmlPlacemark>();

			if (node is KmlPlacemark placemark)
				{
				placemarkNodes.Add(placemark);
				}

			var childNodes = GetKmlChildNodes(node);
			foreach (var childNode in childNodes)
				{
				placemarkNodes.AddRange(GetPlacemarkNodesRecursively(childNode));
				}

			return placemarkNodes;
			}

		/// <summary>
		/// Removes the mappings of the descendants only; the caller removes the item itself.
		/// Removing a key that is absent has no effect, so feature and KML removals can both be
		/// attempted.
		/// </summary>
		private void RemoveItemsRecursively(TreeItemVM item)
			{
			foreach (var child in item.ChildItems)
				{
				_treeItemToKmlNode.Remove(child);
				_treeItemToFeatureNode.Remove(child);
				RemoveItemsRecursively(child);
				}
			}

		/// <summary>
		/// The item mappings must be removed before ClearItems, because they are found by walking
		/// treeVM.Items. A tree that is not registered still has its items cleared, but no layers
		/// are removed.
		/// </summary>
		public void RemoveDataset(ITreeVM kmlTree)
			{
			if (kmlTree is not TreeVM treeVM) return;

			foreach (TreeItemVM parentItem in treeVM.Items)
				{
				_treeItemToKmlNode.Remove(parentItem);
				_treeItemToFeatureNode.Remove(parentItem);
				RemoveItemsRecursively(parentItem);
				}

			treeVM.ClearItems();

			if (_treeToLayers.TryGetValue(kmlTree, out Layers? layers))
				{
				_mapOperationalLayersService.RemoveOperationalLayer(layers.MapLayer, layers.SceneLayer);
				_treeToLayers.Remove(kmlTree);
				}
			}


		/// <summary>
		/// Uses the node's own KML viewpoint first: Camera places the camera at the location with
		/// heading, pitch and roll, and LookAt views the location from Range away. Without a
		/// viewpoint, a zero-size extent gets a camera at distance 1000, pitched 45, aimed at its
		/// center. Otherwise the extent is padded by a twentieth of its larger side: a 2 by 1
		/// extent gets 0.1 added on every side. Any other viewpoint type throws.
		/// </summary>
		private Viewpoint? CreateViewpoint(KmlNode node)
			{
			if (node.Viewpoint is KmlViewpoint vp)
				{
				switch (vp.Type)
					{
					case KmlViewpointType.Camera:
						return new Viewpoint(vp.Location, new Camera(vp.Location, vp.Heading, vp.Pitch, vp.Roll));
					case KmlViewpointType.LookAt:
						return new Viewpoint(vp.Location, new Camera(vp.Location, vp.Range, vp.Heading, vp.Pitch, vp.Roll));
					default:
						throw new InvalidOperationException("Unexpected KmlViewPointType: " + vp.Type);
					}
				}
			else if (node.Extent is not null && !node.Extent.IsEmpty)
				{
				if (node.Extent.Width == 0 && node.Extent.Height == 0)
					{
					// Single point
					return new Viewpoint(node.Extent, new Camera(node.Extent.GetCenter(), 1000, 0, 45, 0));
					}
				else
					{
					var area = node.Extent;
					double distance = Math.Max(node.Extent.Width, node.Extent.Height) / 20;

					return new Viewpoint(new Envelope(area.XMin - distance, area.YMin - distance, area.XMax + distance, area.YMax + distance, area.ZMin - distance, area.ZMax + distance, SpatialReferences.Wgs84));
					}
				}

			return null;
			}

		/// <summary>
		/// Gives one GeoNode per geometry part, all with the same name and type; a null feature or
		/// geometry gives an empty list.
		/// </summary>
		private List<GeoNode> CreateGeoNodeFromFeature(Feature? feature, string featureName, Envelope? maxExtent = null)
			{
			var result = new List<GeoNode>();

			if (feature is null || feature.Geometry is null)
				{
				return result;
				}

			Geometry? geometry = feature.Geometry;
			if (maxExtent is not null)
				{
				geometry = GeometryEngine.Clip(geometry, maxExtent);
				}

			var geoPointsList = ExtractMultiPartGeoPoints(geometry);
			// The type is taken from the clipped geometry.
			QSGeoType geoType = ConvertGeoType(geometry.GeometryType);

			foreach (var geoPoints in geoPointsList)
				{
				result.Add(new GeoNode
					{
					Name = featureName,
					GeoType = geoType,
					Geometry = geoPoints.ToArray()
					});
				}

			return result;
			}

		/// <summary>
		/// Each KmlGeometry of the placemark gives one GeoNode per part, named with the placemark's
		/// raw Name, which may be empty.
		/// </summary>
		private List<GeoNode> CreateGeoNodeFromKmlNode(KmlPlacemark? node, Envelope? maxExtent = null)
			{
			var result = new List<GeoNode>();

			if (node is null)
				{
				return new List<GeoNode>();
				}
			if (node.Geometries != null)
				{
				foreach (KmlGeometry geometry in node.Geometries)
					{
					var geom = geometry.Geometry;
					if (maxExtent is not null)
						{
						geom = GeometryEngine.Clip(geom, maxExtent);
						}

					var geoPointsList = ExtractMultiPartGeoPoints(geom);
					QSGeoType geoType = ConvertGeoType(geom.GeometryType);

					foreach (var geoPoints in geoPointsList)
						{
						var gn = new GeoNode
							{
							Name = node.Name,
							GeoType = geoType,
							Geometry = geoPoints.ToArray(),
							};
						result.Add(gn);
						}
					}
				}

			return result;
			}

		/// <summary>
		/// Anything other than a point, polyline or polygon, such as a multipoint or an envelope,
		/// maps to Invalid.
		/// </summary>
		private QSGeoType ConvertGeoType(GeometryType geoType)
			{
			switch (geoType)
				{
				case GeometryType.Point:
					return QSGeoType.Point;
				case GeometryType.Polyline:
					return QSGeoType.Polyline;
				case GeometryType.Polygon:
					return QSGeoType.Polygon;
				default:
					return QSGeoType.Invalid;
				}
			}

		/// <summary>
		/// Polylines and polygons give one list per part, a MapPoint gives one list with one
		/// position, and any other geometry, or null, gives no lists. Y is passed first and X
		/// second, and the third argument is 0, so any Z value is dropped; coordinates are used as
		/// stored, without reprojection.
		/// </summary>
		private List<List<GeoPosition>> ExtractMultiPartGeoPoints(Geometry? geometry)
			{
			var geoPointsList = new List<List<GeoPosition>>();

			if (geometry is Multipart multipartGeom)
				{
				foreach (var part in multipartGeom.Parts)
					{
					var esriPointCollection = part.Points;

					var geoPoints = new List<GeoPosition>();
					foreach (var point in esriPointCollection)
						{
						var geoPosition = new GeoPosition(point.Y, point.X, 0);
						geoPoints.Add(geoPosition);
						}
					geoPointsList.Add(geoPoints);
					}
				}
			else if (geometry is MapPoint point)
				{
				geoPointsList.Add(new List<GeoPosition> { new GeoPosition(point.Y, point.X, 0) });
				}

			return geoPointsList;
			}

		/// <summary>
		/// Tries, in order, an attribute named exactly "Name" (ignoring case) that has a value,
		/// then any attribute whose name contains "name", such as "NAME_EN". Otherwise it builds
		/// "Unnamed N" from the item's index among its siblings or among the top-level items; for
		/// example, the third unnamed top-level row gives index 2. Items or trees of other types
		/// give "".
		/// </summary>
		public string? TryGetName(ITreeVM itreeVM, ITreeItemVM itreeItemVM)
			{
			if(itreeItemVM is not TreeItemVM treeItemVM) return "";
			if(itreeVM is not TreeVM tree) return "";
			
			// KML file names are easier and more consistently accessible.
			foreach (var attrib in treeItemVM.Attributes)
				{
				if (string.Equals(attrib.Name, "Name", StringComparison.InvariantCultureIgnoreCase))
					{
					if (!string.IsNullOrEmpty(attrib.Value))
						{
						return attrib.Value;
						}
					}
				}

			// Non-KML file name retrieval. E.g. Shapefiles are less standardized.
			foreach (var attrib in treeItemVM.Attributes)
				{
				if (attrib.Name.Contains("Name", StringComparison.InvariantCultureIgnoreCase)) // e.g. Airport Name ...
					{
					if (!string.IsNullOrEmpty(attrib.Value))
						{
						return attrib.Value;
						}
					}
				}
			
			int index = treeItemVM.Parent is not null
				? treeItemVM.Parent.ChildItems.IndexOf(treeItemVM)
				: tree.Items.ToList().IndexOf(treeItemVM);
			
			return Language.Unnamed + " " + index;
			}

		/// <summary>
		/// The name is the file path that the dataset was loaded from.
		/// </summary>
		public string GetName(ITreeVM dataset)
			{
			if(dataset is not TreeVM tree) return "";
			return tree.Name;
			}

		/// <summary>
		/// An item that is not a TreeItemVM sets Selected to null.
		/// </summary>
		public void SelectItem(ITreeVM dataset, ITreeItemVM item)
			{
			if(dataset is not TreeVM tree) return;
			tree.Selected = item as TreeItemVM;
			}
		
		/// <summary>
		/// Used by AddDataset to record KML loading failures.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(VectorDatasetManager));
		}
	}
