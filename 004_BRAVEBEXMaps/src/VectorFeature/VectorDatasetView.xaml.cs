using System.Windows.Controls;
using Prism.Events;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Definitions.Localization;
using BRAVEBEX.Definitions.Tree;
using BRAVEBEX.Maps.Handlers;
using BRAVEBEX.Maps.Messaging;
using BRAVEBEX.Maps.KMLDataSourceNS.Messaging;
using BRAVEBEX.Missions.Elements;
using BRAVEBEX.Missions.Elements.EventParameters;
using BRAVEBEX.Missions.Elements.Extensions;
using System.Windows;
using System.Windows.Controls.Primitives;
using Geo;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Maps.MapManagement.Definitions;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.Abstractions.Factories;
using BRAVEBEX.Maps.Abstractions.Viewing;
using BRAVEBEX.Maps.VectorFeatureNS;
using BRAVEBEX.Maps.MapManagement;

namespace BRAVEBEX.Maps.VectorFeatureNS
{
    /// <summary>
    /// Logique d'interaction pour VectorDatasetView.xaml
    /// </summary>
    public partial class VectorDatasetView : UserControl
    {
        public VectorDatasetView()
        {
            InitializeComponent();
        }
    }
}
