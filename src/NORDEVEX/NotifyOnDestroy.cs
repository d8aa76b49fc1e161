using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace NORDEVEX
{
    /// <summary>
    /// Tells its listeners, with the asset reference it was made from, when its object is destroyed.
    /// </summary>
    public class NotifyOnDestroy : MonoBehaviour
    {
        public event Action<AssetReference, NotifyOnDestroy> OnDestroyed;

        public AssetReference AssetReference { get; set; }

        private void OnDestroy()
        {
            OnDestroyed?.Invoke(AssetReference, this);
        }
    }
}
