/*
 * Declares the layout contract for 3D shop items and their light. It exposes two position lists,
 * an OnUpdatePosition event and repositioning calls that can tween, plus light placement with
 * offset vectors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    public interface IShopItem3DProvider
    {
        List<PositionShop3DData> GroupListItemSpawnPosition { get; }
        List<PositionShop3DData> Items3DPositionSpawn { get; }
        event Action OnUpdatePosition;
        
        /// <summary>
        /// Tweening is on unless false is passed; ArrangePosition has the same default.
        /// </summary>
        void ResetPosition(bool useTween = true);

        void HandleOnExpansion();
        void ArrangePosition(bool usingTween = true);
        
        GameObject LightObject { get; }

        void SetLightObject(Vector3 position, Quaternion rotation);
        Light Light { get; }
        void StartLight();
        void EndLight();

        Vector3 OffsetLightPosition { get; }
        Vector3 OffsetLightRotation { get; }

        /// <summary>
        /// SetupPosition is the only positioning call that takes a ResolutionDefinition, and its
        /// tween flag has no default.
        /// </summary>
        void SetupPosition(ResolutionDefinition data, bool useTween);
    }
}
