using System;
using GameCore.Tools;

namespace GameCore.Data.MapObjects
{
    /// <summary>
    /// On the server a closed door opens while a player who can open doors (every survivor, the
    /// maniac only under the ancient mask) stands within OpenDistance of it, and closes when none
    /// does. The maniac breaks a closed door with hits (BreakDoor); it is destructed once hp
    /// reaches 0.
    /// </summary>
    [Serializable]
    public class Door : MapObject
    {
        public const float OpenDistance = 1.5f;

        /// <summary>
        /// Hits of power 1 that break the door, from the level data.
        /// </summary>
        public int hits = 3;

        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public GameInstanceState<bool> opened = new GameInstanceState<bool>(GameInstanceStatePhase.Normal);

        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public GameInstanceState<bool> destructed = new GameInstanceState<bool>(GameInstanceStatePhase.Normal);

        /// <summary>
        /// Runs from 1 down to 0.
        /// </summary>
        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.MediumFrequency)]
        public GameInstanceStateProgress hp = new GameInstanceStateProgress(GameInstanceStatePhase.Normal) {value = 1};

        /// <summary>
        /// The player who opened the door last. It is in the Pre phase so that clients have it
        /// before opened changes in the same update.
        /// </summary>
        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public GameInstanceStateCustom<PlayerObject, short> opener;

        /// <summary>
        /// Sends the maniac whose hit landed; BreakDoor sends it on every side.
        /// </summary>
        [NonSerialized]
        public Stream<PlayerObject> hitStream = new Stream<PlayerObject>();

        /// <summary>
        /// Sends the angle, in degrees, the broken door is knocked towards: from the maniac to the
        /// door.
        /// </summary>
        [NonSerialized]
        public Stream<short> brokenStream = new Stream<short>();

        public override GameInstanceType GetInstanceType() => GameInstanceType.Door;

        protected override void PreInit()
        {
            opener = new GameInstanceStateCustom<PlayerObject, short>(PlayerToId, IdToPlayer, GameInstanceStatePhase.Pre);
        }

        short PlayerToId(PlayerObject player)
        {
            return player != null ? player.instanceId : (short) 0;
        }

        PlayerObject IdToPlayer(short id)
        {
            if (id == 0 || level == null) return null;
            return level.GetTarget(id) as PlayerObject;
        }

        /// <summary>
        /// Each hit takes power / hits off hp; the hit that empties it destructs the door.
        /// </summary>
        public void Hit(float power, PlayerObject carrier)
        {
            if (destructed.value) return;

            hp.value -= hits > 0 ? power / hits : power;
            if (hp.value > 0) return;

            opened.value = false;
            destructed.value = true;
            brokenStream.Send((short) carrier.GetPosition().Direction(GetPosition()));
        }

        public override void Update(float delta)
        {
            if (Disposed) return;
            if (level.Disposing) return;

            base.Update(delta);

            if (!isServer) return;
            if (destructed.value) return;

            PlayerObject nearest = null;
            var nearestDistance = OpenDistance;
            var players = level.players;
            for (int i = 0, cnt = players.Count; i < cnt; i++)
            {
                var player = players[i];
                if (!player.isActive.value || !player.PlayerProperties.canOpenDoors.value) continue;
                var distance = Distance(player);
                if (distance > nearestDistance) continue;
                nearest = player;
                nearestDistance = distance;
            }

            if (!opened.value && nearest != null)
            {
                opener.value = nearest;
                opened.value = true;
            }
            else if (opened.value && nearest == null)
            {
                opened.value = false;
            }
        }

        public override void Dispose()
        {
            if (Disposed) return;

            hitStream.DisposeSafe(ref hitStream);
            brokenStream.DisposeSafe(ref brokenStream);

            base.Dispose();
        }
    }
}
