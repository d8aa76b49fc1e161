/*
 * Switches URP renderer features on and off by name on the first renderer data of the active
 * Universal pipeline asset, for the feature types it declares. Initialize resolves the game state
 * provider, subscribes to graphics quality changes and reads the renderer data. Shutdown removes
 * that subscription. Enable and Disable keep a list of requested types and toggle the matching
 * renderer feature. On a quality change, every listed feature that is not blacklisted is switched
 * off, the renderer data is read again and those features are switched back on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using NORDEVEX;
using VContainer;

public class RenderFeaturesProvider : IFeatureProvider
{
    private IGameStateProvider _stateProvider;
    private UniversalRenderPipelineAsset _pipelineAsset;
    private ScriptableRendererData _scriptableRendererData;
    /// <summary>
    /// Types requested through Enable, with no duplicates; the quality-change handler replays this
    /// list.
    /// </summary>
    private List<FeatureType> _enabledFeatures = new List<FeatureType>();
    
    public void Initialize()
    {
        _stateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
        _stateProvider.eventGraphicQualityChanged += HandleGraphicsQualityChanged;
        GetScriptableRenderData();
    }

    public void Shutdown()
    {
        _stateProvider.eventGraphicQualityChanged -= HandleGraphicsQualityChanged;
    }

    private void SetAllEnabledFeaturesState(bool enabled)
    {
        foreach (var feature in _enabledFeatures)
        {
            if (BlacklistedFeatures.Contains(feature)) continue;
            if (FeaturesToName.TryGetValue(feature, out var featureName))
            {
                SetActiveRendererFeature(featureName, enabled);
            }
        }
    }
    
    private void GetScriptableRenderData()
    {
        // The renderer data list is a non-public field, so it is read by reflection. Only entry 0
        // is used, and a missing field leaves the data null.
        _pipelineAsset = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
        var propertyInfo = _pipelineAsset.GetType().GetField("m_RendererDataList", BindingFlags.Instance | BindingFlags.NonPublic);
        _scriptableRendererData =
            ((ScriptableRendererData[])propertyInfo?.GetValue(_pipelineAsset))?[0];
    }

    private void HandleGraphicsQualityChanged()
    {
        // Switching features off before the reread and back on after it carries their state over
        // to whichever renderer data is current after the change.
        SetAllEnabledFeaturesState(false);
        GetScriptableRenderData();
        SetAllEnabledFeaturesState(true);
    }

    public void Enable(FeatureType feature)
    {
        if (!_enabledFeatures.Contains(feature))
        {
            _enabledFeatures.Add(feature);
            // A blacklisted feature is still tracked in _enabledFeatures, but
            // SetAllEnabledFeaturesState skips it on a quality change.
            if (BlacklistedFeatures.Contains(feature)) return;
            if (FeaturesToName.TryGetValue(feature, out var featureName))
            {
                SetActiveRendererFeature(featureName, true);
            }
        }
    }

    public void Disable(FeatureType feature)
    {
        if (_enabledFeatures.Contains(feature))
        {
            _enabledFeatures.Remove(feature);
            if (BlacklistedFeatures.Contains(feature)) return;
            if (FeaturesToName.TryGetValue(feature, out var featureName))
            {
                SetActiveRendererFeature(featureName, false);
            }
        }
    }

    private void SetActiveRendererFeature(string featureName, bool isActive)
    {
        // With no renderer data the call does nothing, yet the feature stays in _enabledFeatures.
        if (_scriptableRendererData == null)
        {
            return;
        }
        var hasChange = false;
        foreach (var rendererFeature in _scriptableRendererData.rendererFeatures)
        {
            // Matches by the renderer feature's name and touches only those whose state differs,
            // so SetDirty runs only when at least one changed.
            if (rendererFeature.name == featureName && rendererFeature.isActive != isActive)
            {
                rendererFeature.SetActive(isActive);
                hasChange = true;
            }
        }
        
        if (hasChange)
        {
            _scriptableRendererData.SetDirty();
        }
    }
        

    public FeatureType[] ProvidedFeatures => ProvidedFeaturesImpl;


    private static readonly Dictionary<FeatureType,string> FeaturesToName = new Dictionary<FeatureType, string>()
    {
        {FeatureType.DecalPass,"DecalRendererFeature"}
    };

    private static readonly FeatureType[] BlacklistedFeatures =
    {
        FeatureType.DecalPass
    };

    private static readonly FeatureType[] ProvidedFeaturesImpl =
    {
        FeatureType.DecalPass
    };
}
