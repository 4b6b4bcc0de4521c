/*
 * Implements IRaycaster by combining one result per physics layer, with the layer list cached once
 * from every PhysicsLayers value.
 */
using System;
using GameCore.Common.Game;
using GameCore.Data.MapObjects;

namespace GameSimulation.Core
{
    public class ServerRaycaster : IRaycaster
    {
        private PhysicsLayers[] _layers;

        public ServerRaycaster()
        {
            var layers = Enum.GetValues(typeof(PhysicsLayers));
            _layers = new PhysicsLayers[layers.Length];
            var i = 0;
            foreach (PhysicsLayers layer in layers)
            {
                _layers[i++] = layer;
            }
        }

        private VisibilityBlock Raycast(GameInstance seer, GameInstance target, float distance, PhysicsLayers layer)
        {
            // Returns None for every layer, so the public overload's combined result is None as
            // well.
            return VisibilityBlock.None;
        }

        public VisibilityBlock Raycast(GameInstance seer, GameInstance target, float distance, bool useRefs = false)
        {
            var visibility = VisibilityBlock.None;
            for (var j = 0; j < _layers.Length; j++)
            {
                // Per-layer results are OR-ed together, so a block flag set on any layer carries
                // into the result.
                visibility |= Raycast(seer, target, distance, _layers[j]);
            }
            return visibility;
        }
    }
}
