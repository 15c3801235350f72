namespace BRAVEBEX.Definitions.FeatureSwitcher
{
    /// <summary>Switch of an optional feature; features are off unless the application turns them on.</summary>
    public static class Feature<TFeature>
    {
        static readonly FeatureState _state = new();

        public static FeatureState Is() => _state;
    }

    public sealed class FeatureState
    {
        public bool Enabled { get; set; }
    }

    public class DisallowDemTileDownloadsFeature { }

    public class SwarmingFeature { }

    public class TrilliumGimbalFeature { }
}
