/*
 * Keeps one live distance cell for each pair of level objects in which at least one side is a
 * PlayerObject, so other systems can read or subscribe to how far two objects are apart. The
 * constructor fills the table for every map object and player, and GetDistanceCell creates any
 * pair that is still missing on first request. GetKeys puts both orders of a pair into one
 * canonical key, so (a, b) and (b, a) share a single cell. Every cell is built in UpdateGraph,
 * which hangs under the optional parent graph, and Dispose releases the cells and then the graph.
 */
using System;
using System.Collections.Generic;
using UniRx;
using GameCore.Tools;
using GameCore.Data;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game
{
    public class LevelDistances : IDisposable
    {
        const float UPDATE_PERIOD = 0.2f;

        private ConnectionCollector _connections = new ConnectionCollector();

        GameTimer _timer;
        bool _server;
        float _updateTimer;

        /// <summary>
        /// Child graph of the constructor's parentGraph that owns the distance cells;
        /// LevelVisibility builds its own graph on top of this one.
        /// </summary>
        public CellsGraph UpdateGraph { get; private set; }

        public LevelDistances(List<GameInstance> objects, GameTimer timer, bool server, CellsGraph parentGraph = null)
        {
            _timer = timer;
            _server = server;

            UpdateGraph = new CellsGraph(parentGraph);

            GameInstance i1, i2;
            // The two loops visit every ordered pair, so each unordered pair comes up twice;
            // GetKeys maps both orders to the same key and the ContainsKey checks keep only the
            // first cell made.
            foreach (var obj1 in objects)
            {
                if (!obj1.IsMapObject && !obj1.IsPlayer) continue;

                foreach (var obj2 in objects)
                {
                    if (!obj2.IsMapObject && !obj2.IsPlayer) continue;

                    if (GetKeys(obj1, obj2, out i1, out i2))
                    {
                        if (!_distances.ContainsKey(i1))
                        {
                            _distances.Add(i1, new Dictionary<GameInstance, ICell<float>>());
                        }
                        if (!_distances[i1].ContainsKey(i2))
                        {
                            // The cell combines the two position cells inside UpdateGraph with
                            // Distance; distance is symmetric, so it does not matter that obj1
                            // rather than the canonical i1 supplies the first position.
                            _distances[i1].Add(i2, obj1.Position.MergeInGraph(UpdateGraph, obj2.Position, (pos1, pos2) => pos1.Distance(pos2)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for the same object twice or for two non-player objects. Two players are
        /// ordered by instanceId: ids 7 and 3 give id1 = 3, id2 = 7 in either call order. A player
        /// with a non-player always puts the player in id1.
        /// </summary>
        bool GetKeys(GameInstance obj1, GameInstance obj2, out GameInstance id1, out GameInstance id2)
        {
            id1 = id2 = null;
            if (obj1 == obj2)
                return false;
            if (obj1 is PlayerObject)
            {
                if (obj2 is PlayerObject)
                {
                    if (obj1.instanceId < obj2.instanceId)
                    {
                        id1 = obj1;
                        id2 = obj2;
                    }
                    else
                    {
                        id1 = obj2;
                        id2 = obj1;
                    }
                }
                else
                {
                    id1 = obj1;
                    id2 = obj2;
                }
            }
            else
            {
                if (obj2 is PlayerObject)
                {
                    id1 = obj2;
                    id2 = obj1;
                }
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Outer key is GetKeys' id1 and inner key its id2, so each pair appears exactly once.
        /// </summary>
        Dictionary<GameInstance, Dictionary<GameInstance, ICell<float>>> _distances = new Dictionary<GameInstance, Dictionary<GameInstance, ICell<float>>>();

        Dictionary<GameInstance, Dictionary<Func<uint, uint, uint>, ICell<Point>>> _historyCells = new Dictionary<GameInstance, Dictionary<Func<uint, uint, uint>, ICell<Point>>>();

        public ICell<float> GetDistanceCell(GameInstance obj1, GameInstance obj2)
        {
            return GetCell(obj1, obj2);
        }

        /// <summary>
        /// Returns null for pairs GetKeys rejects; otherwise returns the cached cell or builds a
        /// new one, stores it and returns it.
        /// </summary>
        ICell<float> GetCell(GameInstance obj1, GameInstance obj2)
        {
            GameInstance i1, i2;
            ICell<float> cell = null;

            if (!GetKeys(obj1, obj2, out i1, out i2))
                return null;

            {
                if (!_distances.ContainsKey(i1))
                {
                    _distances.Add(i1, new Dictionary<GameInstance, ICell<float>>());
                }
                if (!_distances[i1].ContainsKey(i2))
                {
                    cell = obj1.Position.MergeInGraph(UpdateGraph, obj2.Position, (pos1, pos2) => pos1.Distance(pos2));
                }
                else
                {
                    return _distances[i1][i2];
                }
                _distances[i1].Add(i2, cell);
                return cell;
            }
        }

        public bool Disposed { get; private set; }

        /// <summary>
        /// A second call does nothing; after the first, the cell tables and UpdateGraph are set to
        /// null, so GetDistanceCell must not be called again.
        /// </summary>
        public void Dispose()
        {
            if (Disposed) return;
            Disposed = true;

            _connections.Dispose();
            _connections = null;

            foreach (var distance1 in _distances.Values)
            {
                foreach (var cell in distance1.Values)
                    cell.Dispose();
                distance1.Clear();
            }
            _distances.Clear();
            _distances = null;

            foreach (var historyCells in _historyCells.Values)
            {
                foreach (var cell in historyCells.Values)
                    cell.Dispose();
                historyCells.Clear();
            }
            _historyCells.Clear();
            _historyCells = null;

            if (UpdateGraph != null)
            {
                UpdateGraph.Dispose();
                UpdateGraph = null;
            }

            _timer = null;
        }
    }
}
