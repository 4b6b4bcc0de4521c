/*
 * A pooled footstep that acts as a cell whose value is itself, so it can be merged with the
 * maniac's position. ManiacOnStep is true only while the step is active and the maniac is within
 * the trigger distance of it. OnSpawn places and activates the step; the static game tick counts
 * down its live time and, at zero, deactivates it and returns it to the owning LevelSteps. Each
 * state change is sent on the dirty and change streams so dependent cells can react.
 */
using System;
using UniRx;
using GameCore.Tools;
using GameCore.Data;

namespace GameCore.Common.Game
{
    public class StepCell : ICell<StepCell>
    {
        Stream<StepCell> _changed = new Stream<StepCell>();
        EmptyStream _dirtyStream = new EmptyStream();

        LevelSteps _pool;

        private Point _position;
        private bool _active = false;
        private float _liveTimer = 0;

        private ConnectionCollector _connection = new ConnectionCollector();

        public EqualityChecker<StepCell> EqualityChecker { get { return _equalityChecker; } }

        private static EqualityChecker<StepCell> _equalityChecker = new EqualityChecker<StepCell>();

        public ICell<bool> ManiacOnStep { get; private set; }

        bool _isDirty = true;

		public bool Active
		{
			get { return _active; }
		}
		public Point Position
		{
			get { return _position; }
		}

        /// <summary>
        /// Explicit interface property with its own storage; it is separate from the public Active,
        /// which reports _active.
        /// </summary>
        bool ICell<StepCell>.Active { get; set; }
        /// <summary>
        /// The cell's value is always this instance, and assignments are ignored.
        /// </summary>
        public StepCell value
        {
            get { return this; }
            set { }
        }

        public EmptyStream Dirty
        {
            get { return _dirtyStream; }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        public int graphLayer { get; set; }

        public StepCell(ICell<Point> maniacPosition, float triggerDistance, LevelSteps pool)
        {
            _pool = pool;

            // Reads _active at the time of evaluation, so an inactive step never counts as stood
            // on, whatever the distance.
            ManiacOnStep = maniacPosition.Merge(this, (manPos, step) =>
            {
                if (!step._active) return false;

                return manPos.Distance(this.Position) <= triggerDistance;
            });

            // The tick stream is static and shared, so the subscription is made under
            // GameTimer.sync and kept in _connection until Dispose.
            lock (GameTimer.sync)
                GameTimer.tickStream.Listen(Tick).AddTo(_connection);
        }

        /// <summary>
        /// Ticks are ignored once disposed, without an owning level, while the level is disposing,
        /// or while inactive. With liveTime 1 and ticks of 0.5, the second tick brings the timer to
        /// 0 and despawns the step.
        /// </summary>
        void Tick(float delta)
        {
            if (Disposed) return;

            if (_pool == null)
                return;
            if (_pool.level == null)
                return;
            if (_pool.level.Disposing)
                return;
            if (!_active) return;

            _liveTimer -= delta;

            if (_liveTimer <= 0)
            {
                OnDespawn();
            }
        }

        /// <summary>
        /// The dirty signal is sent before the value notification.
        /// </summary>
        void Changed()
        {
            _dirtyStream.Send();
            _changed.Send(this.value);
        }

        public void OnSpawn(Point position, float liveTime)
        {
            _position = position;
            _liveTimer = liveTime;
            _active = true;

            Changed();
        }

        /// <summary>
        /// The change is sent before the step goes back onto the pool's stack, so listeners see it
        /// inactive before SpawnStep can reuse it.
        /// </summary>
        void OnDespawn()
        {
            _active = false;

            Changed();

            _pool.DespawnStep(this);
        }

        /// <summary>
        /// Calls the action once with the current value, then subscribes it to later changes.
        /// </summary>
        public IDisposable Bind(Action<StepCell> action, Priority p = Priority.Medium)
        {
            action(value);
            return ListenUpdates(action, p);
        }

        public IDisposable BindGraph(Action<StepCell> action, Priority p = Priority.Medium)
        {
            return Bind(action, p);
        }

        public IDisposable ListenGraphUpdates(Action<StepCell> reaction, Priority p = Priority.Medium)
        {
            return _changed.Listen(reaction, p);
        }

        public IDisposable ListenUpdates(Action<StepCell> reaction, Priority p = Priority.Medium)
        {
            return _changed.Listen(reaction, p);
        }

        public IDisposable OnChanged(Action action, Priority p = Priority.Medium)
        {
            return _changed.Listen(action, p);
        }

        public bool Disposed { get; private set; }
        /// <summary>
        /// Ends the tick subscription and releases ManiacOnStep and both streams; the step is not
        /// removed from the pool's stack here.
        /// </summary>
        public void Dispose()
        {
            if (Disposed) return;
            Disposed = true;

            _connection.Dispose();
            _connection = null;

            if (ManiacOnStep != null)
            {
                ManiacOnStep.Dispose();
                ManiacOnStep = null;
            }

            _dirtyStream.Dispose();
            _dirtyStream = null;

            _changed.Dispose();
            _changed = null;

            _pool = null;
        }
    }
}
