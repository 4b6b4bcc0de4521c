/*
 * Computes which physics layers hide a target from a seer by raycasting once per configured layer
 * mask and combining the blocked layers into a flag set.
 */
using System;
using System.Collections.Generic;
using GameCore.Common.Game;
using GameCore.Data.MapObjects;
using GameCore.Tools;
using UnityEngine;

[Serializable]
    public class ClientRaycaster : global::GameCore.Common.Game.IRaycaster
    {
        public List<LayerPair> LayersMasks;
        public Level level;

        [Serializable]
        public class LayerPair
        {
            public PhysicsLayers PhysicsLayer;
            public LayerMask LayerMask;
        }

        public VisibilityBlock Raycast(GameInstance seer, GameInstance target, float distance, bool useRefs = false)
        {
            // Starts empty, so with no layer pairs or no blocked mask the result is 0. If only the
            // second of two pairs fails, the result holds just that pair's flag.
            VisibilityBlock block = 0;
            foreach (var layerPair in LayersMasks)
            {
                // useRefs tests the instances directly; otherwise both are looked up by instance
                // id within level.
                if (useRefs)
                {
                    if (!GeomUtils.IsTargetVisible(seer, target, layerPair.LayerMask, distance))
                    {
                        block |= LevelVisibility.PhysicsLayersToVisibilityBlock(layerPair.PhysicsLayer);
                    }
                }
                else if (
                    !GeomUtils.IsTargetVisible(seer.instanceId, target.instanceId, level, layerPair.LayerMask, distance)
                    )
                {
                    block |= LevelVisibility.PhysicsLayersToVisibilityBlock(layerPair.PhysicsLayer);
                }
            }
            return block;
        }
    }
