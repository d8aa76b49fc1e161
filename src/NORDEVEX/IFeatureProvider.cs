/*
 * Lifecycle contract: Initialize, Shutdown, and per-FeatureType Enable and Disable over the
 * ProvidedFeatures array.
 */
namespace NORDEVEX
{
    public interface IFeatureProvider
    {
        void Initialize();
        void Shutdown();
        void Enable(FeatureType feature);
        void Disable(FeatureType feature);
        FeatureType[] ProvidedFeatures { get; }
    }
}
