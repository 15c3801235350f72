/*
 * Keeps one process-wide observable list of debug geometry entries, each built from either flight
 * legs or geo positions plus a description and optional arguments. Adds, removals and clearing of
 * the list run through the main dispatcher so bound views see changes on that thread. After each
 * add, NewLegCollection is raised on the calling thread with the new entry so a listener can draw
 * it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Missions.Elements;

namespace BRAVEBEX.Maps.GeometryDebugger
{
	public static class GeometryDebuggerManager
	{
		public static ObservableCollection<DebugGeometry> DebugGeometryList { get; set; } = new ObservableCollection<DebugGeometry>();
		/// <summary>
		/// Starts as an empty lambda, so raising it with no subscribers does nothing; listeners
		/// attach with += and detach with -=.
		/// </summary>
		public static Action<DebugGeometry> NewLegCollection = (a) => { };

		public static void AddLegDebugGeometry(List<FlightLeg> legs, string description, string optionalArgs = "") 
		{
			var collection = new DebugGeometry(description, optionalArgs, legs, null);

            QSDispatcher.MainDispatcher.Invoke(() =>
            {
                DebugGeometryList.Add(collection);
            });
			NewLegCollection?.Invoke(collection);
		}

		public static void AddNodesDebugGeometry(List<GeoPosition> nodes, string description, string optionalArgs = "") 
		{
			var collection = new DebugGeometry(description, optionalArgs, null, nodes);

			QSDispatcher.MainDispatcher.Invoke(() =>
			{
				DebugGeometryList.Add(collection);
			});
			NewLegCollection?.Invoke(collection);
		}

		public static void RemoveDebugGeometry(string id)
		{
			QSDispatcher.MainDispatcher.Invoke(() =>
			{
				// Only the first entry with a matching ID is removed, and an unknown ID leaves the
				// list unchanged.
				var geometry = DebugGeometryList.Where(x => x.ID == id).FirstOrDefault();

				if (geometry == null) return;
                DebugGeometryList.Remove(geometry);
            });
		}

		public static void RemoveAllGeometries()
		{
            QSDispatcher.MainDispatcher.Invoke(() =>
            {
                DebugGeometryList.Clear();
            });
        }
	}
}
