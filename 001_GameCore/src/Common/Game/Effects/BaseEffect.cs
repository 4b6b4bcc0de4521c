/*
 * Timed player effect whose remaining duration is a synced short: the server writes it in Start
 * and Cancel, and every peer reacts when it turns nonzero or zero. Init wires that value to
 * progress and to the start and cancel hooks, so it must run once before the effect is started.
 * Step advances progress each tick, and on the server ends the effect through passedStream and
 * Cancel once progress reaches 1.
 */
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Effects
{
    public abstract class BaseEffect : GameInstanceStateComplex
    {
        public PlayerObject carrier;

        /// <summary>
        /// Seconds of duration: 0 means inactive, a negative value means endless.
        /// </summary>
        [StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public GameInstanceState<short> durationSync = new GameInstanceState<short>(GameInstanceStatePhase.Post);

        public abstract EffectType effectType { get; }

        public bool IsLocal => carrier != null && carrier.isLocal;
        /// <summary>
        /// With no carrier the effect counts as the server; a host carrier can be both server and
        /// local, so both hook sets run.
        /// </summary>
        public bool IsServer => carrier == null || carrier.isServer;
        private ICell<bool> _active;

        public ICell<bool> active
        {
            // Built on first read, so the mapped cell exists only once something has asked for it.
            get { return _active ?? (_active = durationSync.Map(val => val != 0)); }
        }

        private float durationFix = 0f;

        private float duration => durationSync.value;
        private bool endless => durationSync.value < 0;

        public virtual ICell<bool> IsShown => active;

        public Cell<float> progress = new Cell<float>();

        public OnceEmptyStream passedStream = new OnceEmptyStream();

        public BaseEffect() : base(GameInstanceStatePhase.Normal)
        {
            UpdateFrequency = StateUpdateFrequency.HighFrequency;
            TargetType = StateTargetTypes.All;
        }

        private ConnectionCollector _tails = new ConnectionCollector();

        private bool inited = false;

        public void Init()
        {
            if (inited) return;
            inited = true;

            // Any new duration, a restart included, resets progress to 0; a duration of 0 sets it
            // to 1.
            durationSync.Bind((val) => { progress.value = val == 0 ? 1 : 0; }).AddTo(_tails);
            // Hooks run on each active transition, checked against the carrier's roles at that
            // moment; remote hooks run only on peers that are neither server nor owner.
            active.ListenUpdates(val =>
            {
                if (val)
                {
                    if (IsServer)
                    {
                        OnServerStart();
                    }

                    if (IsLocal)
                    {
                        OnLocalStart();
                    }

                    if (!IsLocal && !IsServer)
                    {
                        OnRemoteStart();
                    }
                }
                else
                {
                    if (IsServer)
                    {
                        OnServerCancel();
                    }

                    if (IsLocal)
                    {
                        OnLocalCancel();
                    }

                    if (!IsLocal && !IsServer)
                    {
                        OnRemoteCancel();
                    }
                }
            }).AddTo(_tails);
        }

        internal void Start(float durationVal)
        {
            if (!IsServer) return;
            // Example: durationVal 5 with FixDuration(-2) gives 3; durationVal 2 with -3 gives -1,
            // an endless effect. The short cast drops fractions, so 2.5 becomes 2.
            var dur = durationVal + durationFix;
            durationSync.value = (short) (dur <= 0 ? -1 : dur);
        }

        protected virtual void OnServerStart()
        {
        }

        protected virtual void OnServerCancel()
        {
        }

        protected virtual void OnLocalStart()
        {
        }

        protected virtual void OnLocalCancel()
        {
        }

        protected virtual void OnRemoteStart()
        {
        }

        protected virtual void OnRemoteCancel()
        {
        }

        internal void Cancel()
        {
            if (!IsServer) return;
            durationSync.value = 0;
        }

        public void Step(float delta)
        {
            if (carrier.level.Disposing) return;
            // Example: duration 4 and delta 0.5 add 0.125 per step, so the effect ends after eight
            // steps. Clients advance progress only for display; only the server finishes it.
            if (endless || !active.value) return;
            progress.value += (delta / duration);
            if (!IsServer) return;
            if (progress.value < 1) return;

            passedStream.Send();
            Cancel();
        }

        public void FixDuration(float delta)
        {
            // Only affects later Start calls, not a duration already running.
            durationFix = delta;
        }

        public override void Dispose()
        {
            if(Disposed) return;
            _tails.Dispose();
            _tails = null;
            _active.DisposeSafe(ref _active);
            passedStream.DisposeSafe(ref passedStream);
            carrier = null;
            StaticCell<BaseEffect>.Remove(this);
            base.Dispose();
        }
    }
}
