/*
 * Wraps a Cell<T> as one replicated field of a game instance and decides, for each actor and each
 * update, whether to send it. The constructor binds to value changes, so any change marks every
 * tracked actor dirty. CollectUpdate then checks frequency, target, range, known and dirty state
 * for an actor, serializes at most once per updateIndex, and writes the bytes into the info's Mask
 * and Data under this state's index. A remote actor that leaves range gets one empty ByteString,
 * which the receiver reads as Unknown while it keeps its last value. Server and client timestamp
 * histories allow rewinding with FallBackToTimestamp and ReturnToPresent. When UseHistory is on,
 * pooled per-update snapshots are kept until every player has acknowledged them and input no
 * longer needs them.
 */
using System;
using System.Collections.Generic;
using Google.Protobuf;
using GameCore.Tools.Serialization;

namespace GameCore.Data
{
    public class GameInstanceState<T> : Cell<T>, IGameInstanceState
    {
        /// <summary>
        /// Bit position in info.Mask and key in info.Data, set through SetIndex. An int mask only
        /// holds indices 0 to 31.
        /// </summary>
        protected int index;
        /// <summary>
        /// Used only by the AddDataToInfo paths, separate from the per-actor dirty flags that
        /// CollectUpdate uses.
        /// </summary>
        protected bool dirty;

        protected bool _isServer;

        protected Dictionary<uint, T> _serverHistory;
        protected Dictionary<uint, T> _clientHistory;

        protected T _presentValue;

        protected EmptyStream _dirtyStream;
        protected EmptyStream _clientHistoryUpdated;
        protected EmptyStream _serverHistoryUpdated;

        /// <summary>
        /// When true, AllInRange states skip the out-of-range handling in CollectUpdate and can
        /// reach the OutOfRangePrecisionFunc check.
        /// </summary>
        public bool IgnoreRange = false;

        /// <summary>
        /// Set on the receiving side when the incoming data is ByteString.Empty, which is the
        /// out-of-range marker.
        /// </summary>
        public Cell<bool> Unknown;
        private List<BoolPerActor> _dirtyPerActors;
        private List<BoolPerActor> _knownPerActors;

        protected ByteSerializer.SerializeDelegate Serializer;
        protected ByteSerializer.DeserializeDelegate Deserializer;

        protected struct SentValues
        {
            public int ActorNr;
            public T Value;
        }

        /// <summary>
        /// Snapshot of the value at one update id, taken from a shared static pool. It stays in
        /// _valuesPerUpdate until NoOneNeedsIt turns true.
        /// </summary>
        public class ValuePerUpdate
        {
            public uint UpdateId;
            public T Value;
            public int NeedForPlayersMask;
            public bool NeedForInput;

            public static ValuePerUpdate Get()
            {
                lock (sync)
                {
                    if (_pool.Count > 0)
                        return _pool.Pop();
                }

                return new ValuePerUpdate();
            }

            public bool NoOneNeedsIt => NeedForPlayersMask == 0 && !NeedForInput;

            public void DontNeedForPlayer(int actorNr)
            {
                // Actor numbers start at 1, so actor 1 clears bit 0. With the initial 0x1f mask,
                // actor 3 leaves 0x1b.
                NeedForPlayersMask &= ~(1 << (actorNr - 1));
            }

            /// <summary>
            /// Resets every field before pushing the entry back, so a reused entry carries no stale
            /// value or flags.
            /// </summary>
            public void Return()
            {
                UpdateId = 0;
                Value = default(T);
                NeedForPlayersMask = 0;
                NeedForInput = false;
                lock (sync)
                {
                    _pool.Push(this);
                }
            }

            private static Stack<ValuePerUpdate> _pool = new Stack<ValuePerUpdate>();
            private static object sync = new object();
        }

        private List<ValuePerUpdate> _valuesPerUpdate;

        protected List<SentValues> _sentValues;

        /// <summary>
        /// CollectUpdate runs once per actor for the same updateIndex. This field makes the history
        /// trim and snapshot happen only on the first of those calls.
        /// </summary>
        private long _historyHandledAtUpdateId;
        /// <summary>
        /// With _serializedCache, lets every actor in one update share a single Serialize call.
        /// </summary>
        private long _serializedForUpdateIndex;
        private byte[] _serializedCache;

        #region forceUpdate

        protected EmptyStream _forceUpdate;
        public EmptyStream forceUpdate => _forceUpdate;

        #endregion

        #region InThePast
        
        /// <summary>
        /// True from the first FallBackToTimestamp until ReturnToPresent; while true, _presentValue
        /// holds the real current value.
        /// </summary>
        public bool InThePast {get; private set;}

        #endregion

        #region Index
        public int Index => index;
        #endregion

        #region UseHistory
        public bool UseHistory { get; set; }
        #endregion

        #region UsedByInput
        public bool UsedByInput { get; set; }
        #endregion

        #region Phaase
        
        public GameInstanceStatePhase Phase { get; private set; }

        #endregion

        #region DirtyStream
        public IEmptyStream DirtyStream => _dirtyStream;
        #endregion

        #region ClientHistoryUpdated
        public IEmptyStream ClientHistoryUpdated => _clientHistoryUpdated;
        #endregion

        #region ServerHistoryUpdated
        public IEmptyStream ServerHistoryUpdated => _serverHistoryUpdated;
        #endregion

        #region Target

        public StateTargetTypes TargetType { get; set; }
        public StateUpdateFrequency UpdateFrequency { get; set; }
        public StateDeliveryDistances UpdateRange { get; set; }

        #endregion


        public GameInstanceState(GameInstanceStatePhase phase = GameInstanceStatePhase.Normal)
        {
            _serverHistory = new Dictionary<uint, T>();
            _clientHistory = new Dictionary<uint, T>();
            _dirtyStream = new EmptyStream();
            _clientHistoryUpdated = new EmptyStream();
            _serverHistoryUpdated = new EmptyStream();
            Unknown = new Cell<bool>();

            _dirtyPerActors = new List<BoolPerActor>();
            _knownPerActors = new List<BoolPerActor>();
            _valuesPerUpdate = new List<ValuePerUpdate>();
            _sentValues = new List<SentValues>();
            _historyHandledAtUpdateId = -1;
            _serializedForUpdateIndex = -1;
            _forceUpdate = new EmptyStream();
            Serializer = ByteSerializer.GetSerializer<T>();
            Deserializer = ByteSerializer.GetDeserializer<T>();
            Phase = phase;
            // Low-priority binding: any value change marks every actor already tracked as dirty,
            // raises the flag used by AddDataToInfo and fires DirtyStream. Actors not tracked yet
            // count as dirty anyway through GetDirty.
            Bind((val) =>
            {
                SetAllDirty();
                dirty = true;
                _dirtyStream.Send();
            }, Priority.Low);
        }

        public GameInstanceState(T defaul, GameInstanceStatePhase phase = GameInstanceStatePhase.Normal) : this(phase)
        {
            value = defaul;
        }

        /// <summary>
        /// Returns true when currentValue has drifted far enough from the value last sent to be
        /// worth sending, even though the actor is outside UpdateRange.
        /// </summary>
        public delegate bool OutOfRangePrecisionDelegate(T sentValue, T currentValue);

        private struct BoolPerActor
        {
            public int ActorNr;
            public bool Value;
        }

        public OutOfRangePrecisionDelegate OutOfRangePrecisionFunc;

        public GameInstanceState(OutOfRangePrecisionDelegate outOfRangePrecisionFunc,
            GameInstanceStatePhase phase = GameInstanceStatePhase.Normal) : this(phase)
        {
            OutOfRangePrecisionFunc = outOfRangePrecisionFunc;
        }

        /// <summary>
        /// Linear search over a short per-actor list. An actor seen for the first time is added as
        /// dirty, so it receives the value on its first collection.
        /// </summary>
        private bool GetDirty(int actorNr)
        {
            for (int i = 0, l = _dirtyPerActors.Count; i < l; i++)
            {
                if (_dirtyPerActors[i].ActorNr == actorNr)
                {
                    return _dirtyPerActors[i].Value;
                }
            }

            _dirtyPerActors.Add(new BoolPerActor {ActorNr = actorNr, Value = true});

            return true;
        }

        public void SetDirty(int actorNr, bool dirty)
        {
            for (int i = 0, l = _dirtyPerActors.Count; i < l; i++)
            {
                if (_dirtyPerActors[i].ActorNr == actorNr)
                {
                    _dirtyPerActors[i] = new BoolPerActor { ActorNr = actorNr, Value = dirty };
                    return;
                }
            }

            _dirtyPerActors.Add(new BoolPerActor { ActorNr = actorNr, Value = dirty });
        }

        private void SetAllDirty()
        {
            for (int i = 0, l = _dirtyPerActors.Count; i < l; i++)
            {
                var actorNr = _dirtyPerActors[i].ActorNr;
                _dirtyPerActors[i] = new BoolPerActor { ActorNr = actorNr, Value = true };
            }
        }

        /// <summary>
        /// An actor seen for the first time counts as known. If that actor starts out of range, it
        /// therefore gets one empty marker in CollectUpdate.
        /// </summary>
        private bool GetKnown(int actorNr)
        {
            for (int i = 0, l = _knownPerActors.Count; i < l; i++)
            {
                if (_knownPerActors[i].ActorNr == actorNr)
                {
                    return _knownPerActors[i].Value;
                }
            }

            _knownPerActors.Add(new BoolPerActor { ActorNr = actorNr, Value = true });

            return true;
        }

        public void SetKnown(int actorNr, bool known)
        {
            for (int i = 0, l = _knownPerActors.Count; i < l; i++)
            {
                if (_knownPerActors[i].ActorNr == actorNr)
                {
                    _knownPerActors[i] = new BoolPerActor { ActorNr = actorNr, Value = known };
                    return;
                }
            }

            _knownPerActors.Add(new BoolPerActor { ActorNr = actorNr, Value = known });
        }

        /// <summary>
        /// When nothing has been sent to this actor, it sets none and returns the current value, so
        /// callers must check none before comparing.
        /// </summary>
        protected T GetSentValue(int actorNr, out bool none)
        {
            none = false;
            for (int i = 0, l = _sentValues.Count; i < l; i++)
            {
                if (_sentValues[i].ActorNr == actorNr)
                {
                    return _sentValues[i].Value;
                }
            }

            none = true;

            return value;
        }

        private void SetSentValue(int actorNr, T value)
        {
            for (int i = 0, l = _sentValues.Count; i < l; i++)
            {
                if (_sentValues[i].ActorNr == actorNr)
                {
                    _sentValues[i] = new SentValues {ActorNr = actorNr, Value = value};
                    return;
                }
            }

            _sentValues.Add(new SentValues {ActorNr = actorNr, Value = value});
        }

        /// <summary>
        /// Per-actor send decision. It runs in this order: history bookkeeping, force, frequency
        /// and target filters, range and known handling, the dirty check, the precision check,
        /// ShouldSend, and finally serialization and recording the sent value.
        /// </summary>
        public void CollectUpdate(ref GameInstanceUpdateInfo info, bool local, bool force, StateUpdateFrequency frequencyMask,
            StateDeliveryDistances range, long updateIndex, int actorNr, Action<string> log)
        {
            // Runs before any early return, so the snapshot for this updateIndex is taken even if
            // no actor ends up receiving the value.
            if (UseHistory && _historyHandledAtUpdateId < updateIndex)
            {
                _historyHandledAtUpdateId = updateIndex;
                ClearUpdatesHistory();
                SaveCurrentValueForUpdateId((uint) updateIndex);
            }

            // Force marks the actor dirty before the filters run, so a state filtered out now
            // still sends on a later pass that reaches it.
            if (force)
                SetDirty(actorNr, true);

            // Every bit of UpdateFrequency must be present in frequencyMask. For example,
            // UpdateFrequency 0b110 with mask 0b010 returns here.
            if ((frequencyMask & UpdateFrequency) != UpdateFrequency) return;

            if (TargetType == StateTargetTypes.OnlyLocal && !local) return;

            #region Known handling

            var known = GetKnown(actorNr);
            // A remote actor outside UpdateRange gets a single empty ByteString while it is still
            // known, then becomes unknown and not dirty. Later calls return here until the actor
            // is back in range.
            if (!local && TargetType == StateTargetTypes.AllInRange && !IgnoreRange && (range & UpdateRange) != UpdateRange)
            {
                if (known)
                {
                    if (info == null) info = new GameInstanceUpdateInfo();
                    info.Mask |= 1 << index;
                    info.Data.Add(index, ByteString.Empty);

                    SetDirty(actorNr, false);
                    SetKnown(actorNr, false);
                }

                return;
            }

            // The dirty check applies only to known actors. An actor coming back into range is
            // unknown, so it always gets the value again.
            if (known)
            {
                if (!GetDirty(actorNr)) return;
            }

            #endregion

            // Reached only when IgnoreRange is true, because otherwise this same out-of-range case
            // already returned above. An actor that has never received a value always gets it; any
            // other actor gets it only if the precision function approves.
            if (OutOfRangePrecisionFunc != null && TargetType == StateTargetTypes.AllInRange && !local &&
                (UpdateRange & range) != UpdateRange)
            {
                bool none;
                var sentValue = GetSentValue(actorNr, out none);
                if (!none && !OutOfRangePrecisionFunc(sentValue, value))
                    return;
            }

            if (!ShouldSend(local, frequencyMask, range, updateIndex, actorNr, log))
                return;

            // Serializes only on the first actor that reaches this point in an update; later
            // actors reuse the cached bytes.
            if (_serializedForUpdateIndex != updateIndex)
            {
                _serializedCache = Serialize();
                _serializedForUpdateIndex = updateIndex;
            }

            if (info == null) info = new GameInstanceUpdateInfo();
            info.Mask |= 1 << index;
            // CopyFrom copies the cached array, so each info gets its own buffer even though the
            // cache is shared.
            info.Data.Add(index, ByteString.CopyFrom(_serializedCache));

            SetSentValue(actorNr, value);

            // Only remote actors are marked known again; the local actor's known flag is left
            // unchanged.
            if (!local && !known)
            {
                SetKnown(actorNr, true);
            }

            SetDirty(actorNr, false);
        }

        /// <summary>
        /// Extension point for subclasses, called after all built-in filters; the base version
        /// always allows the send.
        /// </summary>
        protected virtual bool ShouldSend(bool local, StateUpdateFrequency frequencyMask,
            StateDeliveryDistances range, long updateIndex, int actorNr, Action<string> log)
        {
            return true;
        }

        public void SetIndex(int index)
        {
            this.index = index;
        }

        /// <summary>
        /// Overwrites any value already stored at the same timestamp, then fires
        /// ClientHistoryUpdated.
        /// </summary>
        public void SaveInClientHistory(uint timestamp)
        {
            if (_clientHistory.ContainsKey(timestamp))
            {
                _clientHistory[timestamp] = value;
            }
            else
            {
                _clientHistory.Add(timestamp, value);
            }

            _clientHistoryUpdated.Send();
        }

        public void TrimClientHistory(uint timestamp)
        {
            // Keys are collected first because removing from a dictionary while enumerating its
            // Keys throws.
            var keysTotRemove = new List<uint>();
            foreach (var key in _clientHistory.Keys)
            {
                if (key <= timestamp)
                {
                    keysTotRemove.Add(key);
                }
            }

            keysTotRemove.ForEach((uint key) => _clientHistory.Remove(key));
        }

        public void SaveInServerHistory(uint timeStamp)
        {
            if (_serverHistory.ContainsKey(timeStamp))
            {
                _serverHistory[timeStamp] = value;
            }
            else
            {
                _serverHistory.Add(timeStamp, value);
            }

            _serverHistoryUpdated.Send();
        }

        /// <summary>
        /// Removes entries at or before the timestamp, but only on the server.
        /// </summary>
        public void TrimServerHistory(uint timestamp)
        {
            if (!_isServer)
                return;
            
            var keysTotRemove = new List<uint>();
            foreach (var key in _serverHistory.Keys)
            {
                if (key <= timestamp) {
                    keysTotRemove.Add(key);
                }
            }

            keysTotRemove.ForEach((uint key) => _serverHistory.Remove(key));
        }

        /// <summary>
        /// Rewinds to the latest server history entry at or before timeStamp. For keys 10, 20 and
        /// 30 with timeStamp 25, the value becomes that of key 20.
        /// </summary>
        public void FallBackToTimestamp(uint timeStamp)
        {
            if (!_isServer)
                return;
            
            // Saves the real value only on the first rewind, so repeated rewinds do not save a
            // historical value as the present.
            if (!InThePast) {
                _presentValue = value;
            }

            InThePast = true;

            // Starts at 0, so when no key is at or before timeStamp, the value falls back to
            // _presentValue unless a key 0 exists.
            var datedStamp = uint.MinValue;

            foreach (var key in _serverHistory.Keys)
            {
                if (key <= timeStamp)
                {
                    if (key > datedStamp)
                    {
                        datedStamp = key;
                    }
                }
            }

            if (_serverHistory.ContainsKey(datedStamp))
            {
                value = _serverHistory[datedStamp];
            }
            else
            {
                value = _presentValue;
            }
        }

        /// <summary>
        /// Does nothing unless a rewind is active; otherwise it restores the value saved on the
        /// first rewind.
        /// </summary>
        public void ReturnToPresent()
        {
            if (!_isServer)
                return;
            
            if (!InThePast) return;

            InThePast = false;
            value = _presentValue;
        }

        protected virtual byte[] Serialize()
        {
            return Serializer(value);
        }

        protected virtual byte[] SerializeValue(object val)
        {
            return Serializer(val);
        }

        /// <summary>
        /// The deserializer returns an object, and ChangeType converts it to T. This matters when
        /// the wire type TOut differs from T.
        /// </summary>
        protected virtual T Deserialize(byte[] data) {
            var offset = 0;
            return (T) Convert.ChangeType(Deserializer(data, out offset), typeof(T));
        }
            
        protected virtual T Deserialize(ByteString data, out bool unknown)
        {
            // The empty marker keeps the current value and reports it as unknown.
            if (data == ByteString.Empty)
            {
                unknown = true;
                return value;
            }

            unknown = false;
            return Deserialize(data.ToByteArray());
        }

        /// <summary>
        /// Creation path: always writes the value whatever its dirty state, then clears the dirty
        /// flag.
        /// </summary>
        public void AddDataToInfo(GameInstanceCreateInfo info)
        {
            info.Data.Add(index, ByteString.CopyFrom(Serialize()));
            dirty = false;
        }

        public void GetDataFromInfo(GameInstanceCreateInfo info)
        {
            if (info.Data.ContainsKey(index))
            {
                bool unknown;
                value = Deserialize(info.Data[index], out unknown);
                Unknown.value = unknown;
            }
        }

        /// <summary>
        /// Update path without per-actor tracking: it writes only if the value changed since the
        /// last write or if force is set.
        /// </summary>
        public void AddDataToInfo(GameInstanceUpdateInfo info, bool force)
        {
            if (!dirty && !force) return;

            info.Mask |= 1 << index;
            info.Data.Add(index, ByteString.CopyFrom(Serialize()));
            dirty = false;
        }

        /// <summary>
        /// Applies the value only when both the mask bit and the data entry are present. A time of
        /// 0 or less also fires forceUpdate.
        /// </summary>
        public void GetDataFromInfo(GameInstanceUpdateInfo info, float time)
        {
            if ((info.Mask & (1 << index)) != 0)
            {
                if (info.Data.ContainsKey(index))
                {
                    bool unknown;
                    value = Deserialize(info.Data[index], out unknown);
                    Unknown.value = unknown;

                    if (time > 0) return;

                    forceUpdate.Send();
                }
            }
        }

        /// <summary>
        /// Returns an exact match if there is one. Otherwise it walks keys in enumeration order and
        /// remembers the last key below the timestamp; at the first key above, it returns that
        /// earlier entry, or the key above if none was below. uint.MaxValue means no key below has
        /// been found. For keys 10, 20 and 30, timestamp 25 gives 20, and timestamp 5 gives 10.
        /// </summary>
        public object GetServerHistoryValue(uint timestamp)
        {
            uint datedStamp = uint.MaxValue;

            foreach (var key in _serverHistory.Keys)
            {
                if (key == timestamp)
                {
                    return _serverHistory[key];
                }

                if (key < timestamp)
                {
                    datedStamp = key;
                }
                else if (key > timestamp)
                {
                    if (datedStamp < timestamp)
                    {
                        return _serverHistory[datedStamp];
                    }

                    return _serverHistory[key];
                }
            }

            if (datedStamp < timestamp) return _serverHistory[datedStamp];

            // Only reached when the history is empty, so the current value is returned.
            return value;
        }

        /// <summary>
        /// Same lookup as GetServerHistoryValue, run over the client history.
        /// </summary>
        public object GetClientHistoryValue(uint timestamp)
        {
            uint datedStamp = uint.MaxValue;

            foreach (var key in _clientHistory.Keys)
            {
                if (key == timestamp)
                {
                    return _clientHistory[key];
                }

                if (key < timestamp)
                {
                    datedStamp = key;
                }
                else if (key > timestamp)
                {
                    if (datedStamp < timestamp)
                    {
                        return _clientHistory[datedStamp];
                    }

                    return _clientHistory[key];
                }
            }

            if (datedStamp < timestamp) return _clientHistory[datedStamp];

            return value;
        }

        public override void Dispose()
        {
            // The Disposed guard makes a second call do nothing; without it, the nulled fields
            // would throw.
            if (Disposed) return;

            _serverHistory.Clear();
            _serverHistory = null;
            _clientHistory.Clear();
            _clientHistory = null;
            _dirtyStream.Dispose();
            _dirtyStream = null;
            _clientHistoryUpdated.Dispose();
            _clientHistoryUpdated = null;
            _serverHistoryUpdated.Dispose();
            _serverHistoryUpdated = null;
            _forceUpdate.Dispose();
            _forceUpdate = null;

            base.Dispose();
        }

        /// <summary>
        /// The snapshot starts with mask 0x1f, which by DontNeedForPlayer's mapping means actors 1
        /// to 5 still need it. Input also needs it when UsedByInput is set.
        /// </summary>
        private void SaveCurrentValueForUpdateId(uint updateId)
        {
            if (!UseHistory) return;

            var entry = ValuePerUpdate.Get();

            entry.NeedForInput = UsedByInput;
            entry.NeedForPlayersMask = 0x1f;
            entry.UpdateId = updateId;
            entry.Value = value;

            _valuesPerUpdate.Add(entry);
        }

        private ValuePerUpdate GetValuePerUpdate(uint updateId)
        {
            for (int i = 0, l = _valuesPerUpdate.Count; i < l; i++)
            {
                if (_valuesPerUpdate[i].UpdateId == updateId) return _valuesPerUpdate[i];
            }

            return null;
        }

        public T GetValueForUpdateId(uint updateId)
        {
            // Returns the current value for update id 0, when history is off, or when the snapshot
            // has already been released.
            if (updateId <= 0 || !UseHistory) return value;

            var valuePerUpdate = GetValuePerUpdate(updateId);

            return valuePerUpdate != null ? valuePerUpdate.Value : value;
        }

        /// <summary>
        /// Acknowledges every snapshot at or before updateId for this actor, since receiving a
        /// later update covers the earlier ones.
        /// </summary>
        public void PlayerReceivedUpdate(uint updateId, int actorNr)
        {
            if (updateId <= 0 || !UseHistory) return;

            for (int i = 0, l = _valuesPerUpdate.Count; i < l; i++)
            {
                if (_valuesPerUpdate[i].UpdateId > updateId) continue;

                _valuesPerUpdate[i].DontNeedForPlayer(actorNr);
            }
        }

        /// <summary>
        /// Unlike PlayerReceivedUpdate, this releases only the snapshot with exactly this update
        /// id.
        /// </summary>
        public void UsedStateForInput(uint updateId)
        {
            if (!UseHistory) return;

            if (!UsedByInput) return;

            var valuePerUpdate = GetValuePerUpdate(updateId);

            if (valuePerUpdate == null) return;

            valuePerUpdate.NeedForInput = false;
        }

        public void ClearUpdatesHistory()
        {
            if (!UseHistory) return;

            for (int i = 0; i < _valuesPerUpdate.Count; i++)
            {
                // Each released entry goes back to the pool. The i-- balances RemoveAt so the
                // element that shifted into slot i is not skipped.
                if (!_valuesPerUpdate[i].NoOneNeedsIt) continue;

                _valuesPerUpdate[i].Return();
                _valuesPerUpdate.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// A state that also carries a caller-defined Key; the value handling is inherited unchanged.
    /// </summary>
    public class GameInstanceStateWithKey<TKey, TValue> : GameInstanceState<TValue>
    {
        public TKey Key;

        public GameInstanceStateWithKey() : base(GameInstanceStatePhase.Normal)
        {
        }

        public GameInstanceStateWithKey(TKey key) : base(GameInstanceStatePhase.Normal)
        {
            Key = key;
        }

        public GameInstanceStateWithKey(TKey key, TValue value) : base(value, GameInstanceStatePhase.Normal)
        {
            Key = key;
        }
    }

    /// <summary>
    /// Sends the value as TOut on the wire; Deserialize's ChangeType converts it back to T.
    /// </summary>
    public class GameInstanceState<T, TOut> : GameInstanceState<T>
    {
        public GameInstanceState(GameInstanceStatePhase phase = GameInstanceStatePhase.Normal) : base(phase)
        {
            Serializer = ByteSerializer.GetSerializer<TOut>();
            Deserializer = ByteSerializer.GetDeserializer<TOut>();
        }
    }

    /// <summary>
    /// A float state clamped to [0, 1] that is sent as a single byte.
    /// </summary>
    public class GameInstanceStateProgress : GameInstanceState<float>
    {
        public override float value
        {
            get => base.value;
            // Clamps before storing, so 1.5 becomes 1 and -0.2 becomes 0.
            set => base.value = Math.Min(Math.Max(0f, value), 1f);
        }

        public GameInstanceStateProgress(GameInstanceStatePhase phase = GameInstanceStatePhase.Normal) : base(phase)
        {
            Serializer = SerializeProgress;
            Deserializer = DeserializeProgress;
        }

        public static byte[] SerializeProgress(object value)
        {
            var val = Convert.ToSingle(value);
            // The cast truncates. For example, 0.5 becomes 127, which reads back as about 0.498; 1
            // becomes 255, which reads back as exactly 1.
            byte normalized = (byte)(val * 255);
            return new[] {normalized};
        }

        public static object DeserializeProgress(byte[] data, out int newOffset, int offset = 0)
        {
            // Consumes one byte and moves the offset forward by 1 for the caller.
            newOffset = offset + 1;
            return data[offset] / 255f;
        }
    }
}
