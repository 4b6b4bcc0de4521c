/*
 * Groups child synced states under one index and carries them as a single network unit. The
 * constructor collects the children by reflection, sorted by phase and name, and listens for their
 * changes; any change marks the group dirty. Two update paths exist: CollectUpdate tracks
 * dirtiness per actor and packs only the children that report data, while AddDataToInfo serializes
 * the whole group when it is dirty or forced. History calls (save, trim, fall back, return) are
 * passed to each child in list order.
 */
using System;
using System.Collections.Generic;
using GameCore.Tools;
using Google.Protobuf;

namespace GameCore.Data
{
    public class GameInstanceStateComplex : IGameInstanceState
    {
        /// <summary>
        /// Slot of this group in its parent, and also its bit in an update mask.
        /// </summary>
        protected int index;
        /// <summary>
        /// Used only by the AddDataToInfo path; per-actor flags are kept separately for
        /// CollectUpdate.
        /// </summary>
        protected bool dirty;
        protected bool _isServer;


        [NonSerialized] protected List<IGameInstanceState> _states = new List<IGameInstanceState>();


        protected EmptyStream _dirtyStream = new EmptyStream();
        private EmptyStream _forceUpdate = new EmptyStream();
        private EmptyStream _clientHistoryUpdated = new EmptyStream();
        private EmptyStream _serverHistoryUpdated = new EmptyStream();

        private List<DirtyPerActor> _dirtyPerActors = new List<DirtyPerActor>();

        public StateTargetTypes TargetType { get; set; }
        public StateUpdateFrequency UpdateFrequency { get; set; }
        public StateDeliveryDistances UpdateRange { get; set; }

        public IEmptyStream DirtyStream => _dirtyStream;
        public EmptyStream forceUpdate => _forceUpdate;
        public bool InThePast { get; private set; } = false;
        public int Index => index;
        public bool UseHistory { get; set; } = false;
        public bool UsedByInput { get; set; } = false;
        
        public virtual GameInstanceStatePhase Phase { get; protected set; }
        public IEmptyStream ClientHistoryUpdated => _clientHistoryUpdated;
        public IEmptyStream ServerHistoryUpdated => _serverHistoryUpdated;


        /// <summary>
        /// Called from the base constructor before children are gathered, so a derived
        /// constructor's body has not yet run when it executes.
        /// </summary>
        protected virtual void PreInit()
        {
        }

        public GameInstanceStateComplex(GameInstanceStatePhase phase = GameInstanceStatePhase.Normal)
        {
            Phase = phase;
            PreInit();
            _states = ReflectionUtil.GatherStateFieldsSortedByPhaseAndName(this);
            // Every child reports changes through OnDirty, which keeps both dirty paths current.
            _states.ForEach(state => state.DirtyStream.Listen(OnDirty));
        }


        protected void AddState(IGameInstanceState state)
        {
            // Added children are indexed after the gathered ones, in call order.
            state.SetIndex(_states.Count);
            state.DirtyStream.Listen(OnDirty);
            _states.Add(state);
        }


        struct DirtyPerActor
        {
            public int ActorNr;
            public bool Dirty;
        }

        /// <summary>
        /// An actor not seen before is registered as dirty, so its first collection always sends
        /// the group's data.
        /// </summary>
        bool GetDirty(int actorNr)
        {
            for (int i = 0, count = _dirtyPerActors.Count; i < count; i++)
            {
                if (_dirtyPerActors[i].ActorNr == actorNr)
                {
                    return _dirtyPerActors[i].Dirty;
                }
            }

            _dirtyPerActors.Add(new DirtyPerActor() {ActorNr = actorNr, Dirty = true});
            return true;
        }

        void SetDirty(int actorNr, bool dirty)
        {
            for (int i = 0, count = _dirtyPerActors.Count; i < count; i++)
            {
                if (_dirtyPerActors[i].ActorNr == actorNr)
                {
                    _dirtyPerActors[i] = new DirtyPerActor() {ActorNr = actorNr, Dirty = dirty};
                    return;
                }
            }

            _dirtyPerActors.Add(new DirtyPerActor() {ActorNr = actorNr, Dirty = dirty});
        }

        /// <summary>
        /// Only actors already listed are flagged; unknown actors count as dirty anyway through
        /// GetDirty.
        /// </summary>
        void SetAllDirty()
        {
            for (int i = 0, count = _dirtyPerActors.Count; i < count; i++)
            {
                var actorNr = _dirtyPerActors[i].ActorNr;
                _dirtyPerActors[i] = new DirtyPerActor() {ActorNr = actorNr, Dirty = true};
            }
        }

        public void CollectUpdate(ref GameInstanceUpdateInfo info, bool local, bool force,
            StateUpdateFrequency frequencyMask, StateDeliveryDistances range, long updateIndex, int actorNr,
            Action<string> log)
        {
            if (force) SetDirty(actorNr, true);
            // Frequency is a flag test: all bits of this group's frequency must be in the mask.
            // OnlyLocal groups go only to the local actor, AllInRange groups only when the range
            // covers UpdateRange, and a clean actor gets nothing.
            if ((frequencyMask & UpdateFrequency) != UpdateFrequency
                || TargetType == StateTargetTypes.OnlyLocal && !local
                || TargetType == StateTargetTypes.AllInRange && (range & UpdateRange) != UpdateRange 
                || !GetDirty(actorNr))
                return;

            // Children write into subInfo; it stays null if none has data, and then nothing is
            // added for this group.
            GameInstanceUpdateInfo subInfo = null;
            int i = 0, count = _states.Count;
            for (; i < count; i++)
            {
                var state = _states[i];
                state.CollectUpdate(ref subInfo, local, force, frequencyMask, range, updateIndex, actorNr, log);
            }

            if (subInfo != null)
            {
                if (info == null) info = new GameInstanceUpdateInfo();
                // The mask is an int, so this scheme covers indices 0 to 31. A protobuf map's Add
                // rejects a key already present, so each index may be added only once per info.
                info.Mask |= (1 << index);
                info.Data.Add(index, subInfo.ToByteString());
            }

            // Example: actor 7 seen for the first time is dirty, gets the data and is cleared
            // here; the next call returns at the dirty check until a child change or a force marks
            // it again.
            SetDirty(actorNr, false);
        }


        private void OnDirty()
        {
            // Marks the flag for the full-serialize path and every known actor, then notifies the
            // parent.
            dirty = true;
            SetAllDirty();
            _dirtyStream.Send();
        }

        public void SetIndex(int index)
        {
            this.index = index;
        }

        public void TrimClientHistory(uint timestamp)
        {
            for (int i = 0, count = _states.Count; i < count; i++)
            {
                _states[i].TrimClientHistory(timestamp);
            }
        }

        public void TrimServerHistory(uint timestamp)
        {
            for (int i = 0, count = _states.Count; i < count; i++)
            {
                _states[i].TrimServerHistory(timestamp);
            }
        }


        public void FallBackToTimestamp(uint timeStamp)
        {
            for (int i = 0, count = _states.Count; i < count; i++)
            {
                _states[i].FallBackToTimestamp(timeStamp);
            }
        }

        public void ReturnToPresent()
        {
            for (int i = 0, count = _states.Count; i < count; i++)
            {
                _states[i].ReturnToPresent();
            }
        }

        /// <summary>
        /// Each child decides whether to write, from its own dirty state or force.
        /// </summary>
        protected byte[] Serialize(bool force)
        {
            var info = new GameInstanceUpdateInfo();
            for (int i = 0, count = _states.Count; i < count; i++)
            {
                _states[i].AddDataToInfo(info, force);
            }

            return info.ToByteArray();
        }

        protected void Deserialize(byte[] data)
        {
            GameInstanceUpdateInfo info = GameInstanceUpdateInfo.Parser.ParseFrom(data);
            for (int i = 0, count = _states.Count; i < count; i++)
            {
                // Children get time 1, which in this class's own GetDataFromInfo means no
                // forceUpdate is sent.
                _states[i].GetDataFromInfo(info, 1);
            }
        }

        protected void Deserialize(ByteString data)
        {
            Deserialize(data.ToByteArray());
        }

        // Create info
        public void AddDataToInfo(GameInstanceCreateInfo info)
        {
            // Creation always carries the full forced state, then clears the group flag.
            info.Data.Add(index, ByteString.CopyFrom(Serialize(true)));
            dirty = false;
        }

        public void GetDataFromInfo(GameInstanceCreateInfo info)
        {
            if (info.Data.ContainsKey(index))
            {
                Deserialize(info.Data[index]);
            }
        }

        // Update Info
        public void AddDataToInfo(GameInstanceUpdateInfo info, bool force)
        {
            if (!dirty && !force) return;
            info.Mask |= (1 << index);
            info.Data.Add(index, ByteString.CopyFrom(Serialize(force)));
            dirty = false;
        }

        public void GetDataFromInfo(GameInstanceUpdateInfo info, float time)
        {
            if ((info.Mask & (1 << index)) != 0)
            {
                if (info.Data.ContainsKey(index))
                {
                    Deserialize(info.Data[index]);
                    // forceUpdate fires only for a time of 0 or less; positive times just apply
                    // the data.
                    if (time > 0) return;
                    forceUpdate.Send();
                }
            }
        }

        public object GetServerHistoryValue(uint timestamp)
        {
            // The group has no value of its own in history; its children hold it.
            return null;
        }

        public object GetClientHistoryValue(uint timestamp)
        {
            return null;
        }

        public void SaveInClientHistory(uint timestamp)
        {
            for (int i = 0, count = _states.Count; i < count; i++)
            {
                _states[i].SaveInClientHistory(timestamp);
            }
            // Fires after every child has saved, so listeners see the complete snapshot.
            _clientHistoryUpdated.Send();
        }

        public void SaveInServerHistory(uint timestamp)
        {
            for (int i = 0, count = _states.Count; i < count; i++)
            {
                _states[i].SaveInServerHistory(timestamp);
            }
            _serverHistoryUpdated.Send();
        }

        public bool Disposed { get; private set; } = false;

        /// <summary>
        /// Repeated calls do nothing; streams and children are disposed once.
        /// </summary>
        public virtual void Dispose()
        {
            if(Disposed) return;
            Disposed = true;
            _dirtyStream.DisposeSafe(ref _dirtyStream);
            _forceUpdate.DisposeSafe(ref _forceUpdate);
            _clientHistoryUpdated.DisposeSafe(ref _clientHistoryUpdated);
            _serverHistoryUpdated.DisposeSafe(ref _serverHistoryUpdated);
            _states.ClearAndDisposeSafe(ref _states);
        }
    }
}
