/*
 * Forwards download progress for one tile as events: each reported value is published on the
 * aggregator as a tuple of the tile name, the Downloading status and that value.
 */
using Prism.Events;
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Maps.Abstractions;
using System;

namespace BRAVEBEX.Maps.Elevation.DataProviders.ALOS
{
	internal class TileDownloadProgress : IProgress<float>
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly string _tileName;

		public TileDownloadProgress(IEventAggregator eventAggregator, string tileName)
		{
			_eventAggregator = eventAggregator;
			_tileName = tileName;
		}

		public void Report(float value)
		{
			_eventAggregator.GetEvent<TileDownloadStatusChangedEvent>().Publish((_tileName, TileDownloadStatus.Downloading, value));
		}
	}
}
