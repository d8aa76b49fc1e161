/*
 * Turns feature types on and off in the providers that own them, keyed by the unique IDs of the
 * instances that request them. Awake maps each feature type to the provider claiming it, marks
 * every enum value as disabled and resolves the game state provider. Start then initializes the
 * providers, and OnDestroy shuts them down. Enable records the instance and asks the provider to
 * switch the type on only when it is not already on. Disable drops the instance and switches the
 * type off once no recorded instance of it is left. CanEnableFeature and CanDisableFeature add a
 * per-type gate on top of this counting, tying DecalPass to whether the game has started.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NORDEVEX;
using VContainer;

/// <summary>
/// Reference-counts feature requests by instance ID. A feature type is enabled when its first
/// instance asks and disabled when the last instance that asked releases it.
/// </summary>
public class FeatureManager : MonoBehaviour,IFeatureManager
{
    /// <summary>
    /// Maps each requesting instance's unique ID to the feature type it asked for; the entries per
    /// type are the reference count.
    /// </summary>
    private Dictionary<int, FeatureType> _featureInstances = new Dictionary<int, FeatureType>();
    /// <summary>
    /// Last state set through a provider for each feature type; Awake seeds every enum value with
    /// false.
    /// </summary>
    private Dictionary<FeatureType, bool> _featureStatuses = new Dictionary<FeatureType, bool>();
    /// <summary>
    /// One provider per feature type, filled in Awake from each provider's ProvidedFeatures.
    /// </summary>
    private Dictionary<FeatureType,IFeatureProvider> _featureProviderByFeatureType;
    
    private List<IFeatureProvider> _featureProviders;
    private IGameStateProvider _gameStateProvider;
    
    private Dictionary<FeatureType,int> FeatureUsedCount
    {
        get
        {
            // Builds a fresh count of recorded instances for every enum value, zeros included.
            var featureUsedCountDict = new Dictionary<FeatureType, int>();
            foreach (var featureType in featureTypes)
            {
                var count = 0;
                foreach (var (_,type) in _featureInstances)
                {
                    if (type == featureType) count++;
                }
                featureUsedCountDict.Add(featureType,count);
            }
            return featureUsedCountDict;
        }
    } 
    
    private IEnumerable<FeatureType> featureTypes =
        ((FeatureType[])System.Enum.GetValues(typeof(FeatureType))).Cast<FeatureType>();
    
    private void InstantiateProviders()
    {
        _featureProviders.Add(new RenderFeaturesProvider());
    }

    private void Awake()
    {
        _featureProviderByFeatureType = new Dictionary<FeatureType, IFeatureProvider>();
        _featureProviders = new List<IFeatureProvider>();
        // Requires CoreLifetimeScope.SharedContainer to be ready before this component's Awake
        // runs.
        _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
        InstantiateProviders();
        foreach (var provider in _featureProviders)
        {
            foreach (var featureType in provider.ProvidedFeatures)
            {
                // When two providers claim the same type, the first one registered keeps it and
                // the later claim is only logged.
                if (_featureProviderByFeatureType.ContainsKey(featureType))
                {
                    Debug.LogError($"Feature {featureType} already has an provider!");
                    continue;
                }

                _featureProviderByFeatureType.Add(featureType, provider);
            }
        }

        foreach (var featureType in featureTypes)
        {
            _featureStatuses.Add(featureType,false);   
        }
    }
    
    private void Start()
    {
        foreach (var featureProvider in _featureProviders)
        {
            featureProvider.Initialize();
        }
    }

    private void OnDestroy()
    {
        foreach (var featureProvider in _featureProviders)
        {
            featureProvider.Shutdown();
        }
    }

    /// <summary>
    /// Forwards straight to the type's provider without touching the instance map or
    /// _featureStatuses.
    /// </summary>
    private void DisableInProvider(FeatureType feature)
    {
        if (_featureProviderByFeatureType.TryGetValue(feature,out var provider))
        {
            provider.Disable(feature);
        }
        else
        {
            Debug.LogError($"No provider to support feature {feature}");
        }
    }
    
    public void Enable(IFeatureInstance featureInstance)
    {
        var instanceID = featureInstance.GetUniqueID();
        var featureType = featureInstance.GetFeatureType();
        
        // A repeated ID is ignored, so one instance never counts twice.
        if (_featureInstances.TryGetValue(instanceID,out var _))
        {
            return;
        } 
        // The instance is recorded before the gate below, so a refused request still holds a
        // reference that a later Disable must release.
        _featureInstances.Add(instanceID,featureType);
        
        // For DecalPass this refuses until the game has started; an Enable from another instance
        // after the start then switches it on.
        if (!CanEnableFeature(featureType))
        {
            return;
        }

        if (IsFeatureEnabled(featureType))
        {
            return;
        }

        // A type with no provider stays recorded but marked disabled.
        if (_featureProviderByFeatureType.TryGetValue(featureType,out var provider))
        {
            provider.Enable(featureType);
            _featureStatuses[featureType] = true;
            Debug.Log($"Enable feature: {featureType}");
        }
    }

    public void Disable(IFeatureInstance featureInstance)
    {
        var instanceID = featureInstance.GetUniqueID();
        var featureType = featureInstance.GetFeatureType();
        if (!_featureInstances.TryGetValue(instanceID,out var _))
        {
            return;
        } 

        _featureInstances.Remove(instanceID);
        
        // Disable goes ahead only when no other instances of the same type remain.
        if (GetFeatureUsedCount(featureType) > 0)
        {
            return;
        }

        // While the game is started, DecalPass stays on even after its last instance is released.
        if (!CanDisableFeature(featureType))
        {
            return;
        }
        
        if (IsFeatureDisabled(featureType))
        {
            return;
        }
        
        if (_featureProviderByFeatureType.TryGetValue(featureType,out var provider))
        {
            provider.Disable(featureType);
            _featureStatuses[featureType] = false;
            Debug.Log($"Disable feature: {featureType}");
        }
    }
    
    /// <summary>
    /// Both this check and IsFeatureDisabled return false for a type missing from _featureStatuses,
    /// so they are not opposites.
    /// </summary>
    private bool IsFeatureEnabled(FeatureType featureType)
    {
        return _featureStatuses.TryGetValue(featureType, out var isEnabled) && isEnabled;
    }

    private bool IsFeatureDisabled(FeatureType featureType)
    {
        return _featureStatuses.TryGetValue(featureType, out var isEnabled) && !isEnabled;
    }

    private bool CanDisableFeature(FeatureType featureType)
    {
        switch (featureType)
        {
            case FeatureType.DecalPass:
                return !_gameStateProvider.IsGameStarted;
        }

        return true;
    }
    
    private bool CanEnableFeature(FeatureType featureType)
    {
        switch (featureType)
        {
            case FeatureType.DecalPass:
                return _gameStateProvider.IsGameStarted;
        }
        
        return true;
    }


    /// <summary>
    /// Linear scan over all recorded instances. If IDs 1 and 2 are both DecalPass, releasing 1
    /// leaves a count of 1 and the provider is not touched.
    /// </summary>
    private int GetFeatureUsedCount(FeatureType featureType)
    {
        var counter = 0;
        foreach (var (_,type) in _featureInstances)
        {
            if (featureType == type) counter++;
        }

        return counter;
    }
}
