namespace BRAVEBEX.Definitions.FeatureSwitcher
{
    /// <summary>Switch of an optional feature; features are off unless the application turns them on.</summary>
    public static class Feature<TFeature>
    {
        static readonly FeatureState _state = new(typeof(TFeature).Name);

        public static FeatureState Is() => _state;
    }

    public sealed class FeatureState
    {
        internal FeatureState(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public bool Enabled { get; set; }
    }

    public class DisallowDemTileDownloadsFeature { }

    public class SwarmingFeature { }

    public class TrilliumGimbalFeature { }
}
