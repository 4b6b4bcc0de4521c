/*
 * Builds and sends per-player state update messages. Each player gets an event queue at
 * construction, which AddEventToPlayer and AddEventToAll fill. SendUpdates advances the update
 * counter. For each human player still in the match, it gathers updates from every game instance
 * by distance band and frequency mask, adds that player's queued events, and sends the result to
 * the player's actor number. SendForceUpdate does this for one player without advancing the
 * counter.
 */
using System.Collections.Generic;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Data
{
    public class UpdateStatesContext
    {
        /// <summary>
        /// Incremented once per SendUpdates call and stamped on each outgoing message;
        /// SendForceUpdate reuses the current value.
        /// </summary>
        public long UpdateId = 0;

        public float MinRange = 15;
        public float MediumRange = 30;
        public float BigRange = 60;

        private IList<PlayerObject> _players;
        private IList<GameInstance> _instances;
        private Dictionary<PlayerObject,List<GameEventInfo>> _eventsPerPlayer = new Dictionary<PlayerObject, List<GameEventInfo>>();

        public Stream<UpdateStateMessage, int> SendUpdateStream = new Stream<UpdateStateMessage,int>();

        public UpdateStatesContext (IList<PlayerObject> players,IList<GameInstance> instances)
        {
            _players = players;
            _instances = instances;

            // Queues exist only for players present in the list at construction; any lookup for a
            // player without one throws KeyNotFoundException.
            for (int i = 0, pCount = players.Count; i < pCount; i++)
            {
                this._eventsPerPlayer.Add(players[i], new List<GameEventInfo>());
            }
        }

        public void AddEventToPlayer (GameEventInfo e, PlayerObject player)
        {
            _eventsPerPlayer[player].Add(e);
        }

        public void AddEventToAll (GameEventInfo e)
        {
            for (int i = 0, pCount = _players.Count; i < pCount; i++)
            {
                _eventsPerPlayer[_players[i]].Add(e);
            }
        }

        public void SendUpdates(StateUpdateFrequency frequencyMask)
        {
            UpdateId++;

            // Stays null until an instance or a queued event contributes something, so a player
            // with nothing new receives no message.
            UpdateStateMessage message = null;

            for (int p = 0, pCount = _players.Count; p < pCount; p++)
            {
                PlayerObject playerObject = _players[p];

                // Bots, and players whose match has ended (their client has its end message and
                // leaves), are skipped, and their queued events are never cleared here, so their
                // lists keep growing.
                if (playerObject.playerData.isBot || playerObject.IsEnded)
                    continue;

                for (int i = 0, iCount = _instances.Count; i < iCount; i++)
                {
                    CollectUpdateForPlayer(ref message,playerObject, _instances[i], frequencyMask,UpdateId);
                }

                List<GameEventInfo> events = _eventsPerPlayer[playerObject];
                if (events.Count > 0)
                {
                    if(message == null)
                        message = new UpdateStateMessage();

                    message.Events.Add(events);
                    events.Clear();
                }

                if (message != null)
                {
                    // The long counter is cast to uint; in the default unchecked context only its
                    // low 32 bits are sent.
                    message.Id = (uint) UpdateId;
                    SendUpdateStream.Send(message, playerObject.playerData.actorNr);
                }

                message = null;
            }
        }

        public void SendForceUpdate(PlayerObject player, StateUpdateFrequency frequencyMask)
        {
            UpdateStateMessage message = null;

            for (int i = 0, iCount = _instances.Count; i < iCount; i++)
            {
                // Same gathering as SendUpdates but with force set, under the id of the last
                // regular update.
                CollectUpdateForPlayer(ref message,player, _instances[i], frequencyMask, UpdateId, true);
            }

            List<GameEventInfo> events = _eventsPerPlayer[player];
            if (events.Count > 0)
            {
                if(message == null)
                    message = new UpdateStateMessage();

                message.Events.Add(events);
                events.Clear();
            }

            if (message != null)
            {
                message.Id = (uint)UpdateId;
                SendUpdateStream.Send(message,player.playerData.actorNr);
            }
        }

        private void CollectUpdateForPlayer(ref UpdateStateMessage msg,PlayerObject player, GameInstance instance, StateUpdateFrequency frequencyMask, long updateIndex,bool force = false)
        {
            // When this player is inspecting someone else, distance is measured from the inspected
            // player's position, so range banding follows the player being viewed.
            PlayerObject inspectedPlayer = player.inspectingPlayer.value;
            float distance;
            if (inspectedPlayer != null && inspectedPlayer != player)
            {
                distance = inspectedPlayer.Position.value.Distance(instance.Position.value);
            }
            else
            {
                distance = player.Position.value.Distance(instance.Position.value);
            }

            StateDeliveryDistances dist = GetRangeMask(distance);

            // True when the instance is this player's own object; BeforeSerialize runs on each
            // instance once per player collected, not once per send.
            bool isPlayer = player == instance;
            instance.BeforeSerialize();
            instance.CollectUpdate(ref msg,player, frequencyMask, dist, isPlayer, force, updateIndex);
        }


        /// <summary>
        /// Bands are half-open: with the defaults, 14.9 gives SmallRange, exactly 15 or 20 gives
        /// MediumRange, and 30 or more gives BigRange.
        /// </summary>
        private StateDeliveryDistances GetRangeMask(float distance)
        {
            if (distance < MinRange) return StateDeliveryDistances.SmallRange;
            if (distance < MediumRange) return StateDeliveryDistances.MediumRange;
            return StateDeliveryDistances.BigRange;

        }
    }
}
