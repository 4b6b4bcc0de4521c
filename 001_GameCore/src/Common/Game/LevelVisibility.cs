/*
 * Decides, for each player seer and each other map object or player, what blocks the seer's view,
 * as a VisibilityBlock flag set held in a live cell. Each cell derives from the pair's distance
 * cell in LevelDistances: beyond the seer's vision distance it reports OutOfRange, otherwise it
 * asks the shared static Raycaster, and for player targets it also adds Invisibility.
 * GetVisibilityCell hands out these prebuilt cells and GetVisibility raycasts directly without a
 * cell. A static table maps physics layers to the visibility flags of the same name.
 */
using System;
using System.Collections.Generic;
using UniRx;
using GameCore.Data;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game
{
    public class LevelVisibility : IDisposable
    {
        public class Map
        {
            public PhysicsLayers PhysicsLayer;
            public VisibilityBlock VisibilityBlock;
        }

        static object sync = new object();
        internal static List<Map> _layers = new List<Map>();

        /// <summary>
        /// Pairs each PhysicsLayers value with the VisibilityBlock value whose enum name is
        /// identical; names found in only one enum get no entry.
        /// </summary>
        static LevelVisibility()
        {
            var physNames = Enum.GetNames(typeof(PhysicsLayers));
            var visNames = Enum.GetNames(typeof(VisibilityBlock));
            foreach (var physName in physNames)
            {
                foreach (var visName in visNames)
                {
                    if (physName == visName)
                    {
                        _layers.Add(
                            new Map {
                                PhysicsLayer = (PhysicsLayers)Enum.Parse(typeof(PhysicsLayers), physName),
                                VisibilityBlock = (VisibilityBlock)Enum.Parse(typeof(VisibilityBlock), visName),
                            }
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Linear search of the name-matched table; a layer with no same-named flag yields
        /// VisibilityBlock.None.
        /// </summary>
        public static VisibilityBlock PhysicsLayersToVisibilityBlock(PhysicsLayers layer)
        {
            Map map = null;
            for (int i = 0, count = _layers.Count; i < count; ++i)
            {
                map = _layers[i];
                if (map.PhysicsLayer == layer)
                    return map.VisibilityBlock;
            }
            return VisibilityBlock.None;
        }

        /// <summary>
        /// Shared by every instance and by all visibility cells; the setter takes the lock but the
        /// getter does not.
        /// </summary>
        private static IRaycaster _raycaster;
        public static IRaycaster Raycaster {
            get {
                return _raycaster;
            }
            set
            {
                lock (sync)
                {
                    _raycaster = value;
                }
            }
        }
        public CellsGraph UpdateGraph { get; private set; }

        /// <summary>
        /// Only pairs built by the constructor exist, so a seer that is not a PlayerObject, or an
        /// object asked about itself, throws here instead of returning null.
        /// </summary>
        public ICell<VisibilityBlock> GetVisibilityCell(GameInstance seer, GameInstance target)
        {
            if (_visibility.ContainsKey(seer))
            {
                if (_visibility[seer].ContainsKey(target))
                {
                    return _visibility[seer][target];
                }
            }
            throw new NullReferenceException("LevelVisibility: no visibility cell for seer [" + seer.instanceId + "] and target [" + target.instanceId + "]");
        }

        /// <summary>
        /// Casts right away against the shared Raycaster, bypassing the cells and their distance
        /// check.
        /// </summary>
        public VisibilityBlock GetVisibility(GameInstance seer, GameInstance target, float distance, bool useRefs = false)
        {
            return Raycaster.Raycast(seer, target, distance, useRefs);
        }

        Dictionary<GameInstance, Dictionary<GameInstance, ICell<VisibilityBlock>>> _visibility = new Dictionary<GameInstance, Dictionary<GameInstance, ICell<VisibilityBlock>>>();

        public LevelVisibility(LevelDistances distances, List<GameInstance> objects, IRaycaster raycaster, params VisibilityBlock[] physicsLayers)
        {
            // Only the first raycaster supplied becomes the shared one; later constructors keep
            // the existing one.
            if (Raycaster == null) Raycaster = raycaster;

            UpdateGraph = new CellsGraph(distances.UpdateGraph);

            foreach (var obj1 in objects)
            {
                var seer = obj1 as PlayerObject;
                if (seer == null) continue;

                foreach (var target in objects)
                {
                    // Skips the seer itself and any object that is neither a map object nor a
                    // player, matching the pairs LevelDistances created.
                    if (target == obj1 || (!target.IsMapObject && !target.IsPlayer)) continue;

                    if (!_visibility.ContainsKey(obj1))
                    {
                        _visibility.Add(obj1, new Dictionary<GameInstance, ICell<VisibilityBlock>>());
                    }

                    if (!_visibility[obj1].ContainsKey(target))
                    {
                        var playerTarget = target as PlayerObject;
                        if (playerTarget != null)
                        {
                            // For player targets the distance cell is merged with the target's
                            // invisibility cell. With visionDistance 10, a distance of 12 and
                            // invisibility on, the result is Invisibility | OutOfRange and no
                            // raycast happens; at distance 5 with invisibility off it is None
                            // combined with the raycast result.
                            _visibility[obj1].Add(target,
                                distances.GetDistanceCell(seer, target).Merge(
                                    playerTarget.PlayerProperties.invisibility,
                                    (dist, invis) =>
                                    {
                                        var r = VisibilityBlock.None;
                                        if (invis) r |= VisibilityBlock.Invisibility;
                                        if (dist > seer.data.visionDistance)
                                        {
                                            r |= VisibilityBlock.OutOfRange;
                                            return r;
                                        }
                                        r |= Raycaster.Raycast(seer, target, seer.data.visionDistance, false);
                                        return r;
                                    }));
                        }
                        else
                            _visibility[obj1].Add(target,
                                 distances.GetDistanceCell(seer, target).MapInGraph(

                            UpdateGraph,
                            dist => dist > seer.data.visionDistance ? VisibilityBlock.OutOfRange : Raycaster.Raycast(seer, target, seer.data.visionDistance, false)));
                    }
                }
            }
        }

        public bool Disposed { get; private set; }

        /// <summary>
        /// The graph is disposed first, then every visibility cell; after this _visibility is null
        /// and GetVisibilityCell must not be called.
        /// </summary>
        public void Dispose()
        {
            if (Disposed) return;
            Disposed = true;

            if (UpdateGraph != null)
            {
                UpdateGraph.Dispose();
                UpdateGraph = null;
            }

            foreach (var targetCells in _visibility.Values)
            {
                foreach (var cell in targetCells.Values)
                    cell.Dispose();
                targetCells.Clear();
            }

            _visibility.Clear();
            _visibility = null;
        }

        public delegate bool RaycastFunc(GameInstance seer, GameInstance target, float distance, int layerMask);
    }
}
