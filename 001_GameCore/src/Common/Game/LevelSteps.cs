/*
 * Pools the reusable footstep cells that mark where steps appear on the level and counts how many
 * of them the maniac currently stands on. SpawnStep reuses a step from the inactive stack or
 * creates one, and each StepCell pushes itself back through DespawnStep when its live time runs
 * out. ManiacOnAnyStep turns the running count into a boolean cell.
 */
using System;
using System.Collections.Generic;
using UniRx;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game
{
    public class LevelSteps : IDisposable
    {
        /// <summary>
        /// Must be set before SpawnStep is called, since SpawnStep reads the maniac spawn from it;
        /// StepCell also reads it while ticking.
        /// </summary>
        public Level level;

        public bool Disposed { get; private set; }

        public void Dispose()
        {
            if (Disposed) return;
            Disposed = true;

            _connections.Dispose();
            _connections = null;

            _maniacPosition = null;

            // Only steps sitting in the inactive stack are disposed here.
            while (_inactiveSteps.Count > 0)
            {
                _inactiveSteps.Pop().Dispose();
            }

            _maniacOnAnyStep.DisposeSafe(ref _maniacOnAnyStep);
            _stepsUnderManiacCount.DisposeSafe(ref _stepsUnderManiacCount);
            _inactiveSteps = null;
            level = null;
        }

        private ConnectionCollector _connections = new ConnectionCollector();

        ICell<Point> _maniacPosition;

        Stack<StepCell> _inactiveSteps = new Stack<StepCell>();

        float _triggerDistance;

        ICell<bool> _maniacOnAnyStep;

        Cell<int> _stepsUnderManiacCount = new Cell<int>();

        public ICell<bool> ManiacOnAnyStep {
            // Created on first access as a mapping of the counter, so it is true while at least
            // one step reports the maniac on it.
            get { return _maniacOnAnyStep ?? (_maniacOnAnyStep = _stepsUnderManiacCount.Map(count => count > 0)); }
        }

        public void DespawnStep(StepCell step)
        {
            _inactiveSteps.Push(step);
        }

        public void SpawnStep(Point position, float liveTime)
        {
            // Steps closer than Level.noStepsDistance to the maniac spawn, or with no positive
            // live time, are dropped without touching the pool.
            if (position.Distance(level.maniacSpawn.position) < Level.noStepsDistance) return;

            if (liveTime <= 0) return;

            StepCell step;

            // A pooled step keeps the counter listener it got when it was created, because that
            // subscription stays in _connections, so only new steps are wired up.
            if (_inactiveSteps.Count > 0)
            {
                step = _inactiveSteps.Pop();
            }
            else
            {
                step = new StepCell(_maniacPosition, _triggerDistance, this);

                // Counts a new step that already reports true, since ListenUpdates only delivers
                // later changes.
                if (step.ManiacOnStep.value)
                    _stepsUnderManiacCount.value += 1;
                
                step.ManiacOnStep.ListenUpdates((onStep) =>
                {
                    if (onStep)
                        _stepsUnderManiacCount.value += 1;
                    else
                        _stepsUnderManiacCount.value -= 1;
                }).AddTo(_connections);
            }

            step.OnSpawn(position, liveTime);
        }

        public LevelSteps(PlayerObject maniac, float triggerDistance)
        {
            _maniacPosition = maniac.position;
            _triggerDistance = triggerDistance;
        }
    }
}
