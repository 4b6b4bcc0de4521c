/*
 * Picks a survivor on the server and reveals its position to the carrier, then locally points a
 * compass minimap notification at it with a live distance label. The server chooses the nearest
 * survivor in Normal, Adrenaline or Wounded state, falls back to a random survivor, and publishes
 * its instance id in targetPlayer. The local side looks that id up among the level's players.
 * Subscriptions stay in _tails until local cancel or Dispose.
 */
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Effects
{
    public class ShowSurvivorEffect : BaseEffect
    {
        /// <summary>
        /// A value of 0 means no target. Server cancel resets it to 0, and local start does nothing
        /// while it is 0.
        /// </summary>
        [StateTarget(StateTargetTypes.OnlyLocal)]
        public GameInstanceState<short> targetPlayer = new GameInstanceState<short>(GameInstanceStatePhase.Pre);

        /// <summary>
        /// Set on the server to the chosen survivor and on the local side from the id lookup.
        /// Server cancel uses it to restore range, and local cancel clears it.
        /// </summary>
        private PlayerObject targetPlayerObject;

        private ConnectionCollector _tails = new ConnectionCollector();

        public override EffectType effectType
        {
            get { return EffectType.ShowSurvivor; }
        }

        protected override void OnServerStart()
        {
            base.OnServerStart(); // for event order
            PlayerObject player = null;
            var nearestDistance = float.MaxValue;
            var distance = 0f;
            for (int i = 0, cnt = carrier.level.survivors.Count; i < cnt; i++)
            {
                var survivor = carrier.level.survivors[i];
                // Survivors in other states are skipped. If none qualify, player stays null and
                // the random fallback below applies.
                if (!survivor.CheckState(PlayerState.Normal, PlayerState.Adrenaline, PlayerState.Wounded))
                    continue;
                distance = survivor.Position.value.Distance(carrier.Position.value);
                // The strict less-than keeps the earlier survivor in list order when two are the
                // same distance away.
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    player = survivor;
                }
            }

            targetPlayerObject = player ?? carrier.level.survivors.Random();
            targetPlayerObject.position.IgnoreRange = true;
            targetPlayerObject.position.SetDirty(carrier.playerData.actorNr, true);
            targetPlayerObject.position.SetKnown(carrier.playerData.actorNr, true);
            targetPlayer.value = targetPlayerObject.instanceId;
        }

        protected override void OnServerCancel()
        {
            base.OnServerCancel();
            targetPlayerObject.position.IgnoreRange = false;
            targetPlayer.value = 0;
        }

        protected override void OnLocalStart()
        {
            if (targetPlayer.value == 0) return;
            var players = this.carrier.level.players;
            for (int i = 0, cnt = players.Count; i < cnt; i++)
            {
                if (players[i].instanceId != targetPlayer.value)
                    continue;
                targetPlayerObject = players[i];
                break;
            }

            var notification = new MinimapNotification
            {
                minimapEvent = MinimapEvent.Compass,
                target = targetPlayerObject
            };

            active.ListenUpdates(val =>
            {
                if (!val) notification.time = 0;
            }).AddTo(_tails);
            // Carrier moves only refresh the label, while target moves also copy the new position
            // into the notification.
            carrier.position.ListenUpdates(val =>
            {
                UpdateText(notification);
            }).AddTo(_tails);
            notification.target.Position.Bind(val =>
            {
                notification.position = val;
                UpdateText(notification);
            }).AddTo(_tails);

            carrier.SendNotification(notification);
        }

        protected override void OnLocalCancel()
        {
            targetPlayerObject = null;
            _tails.Dispose();
        }

        private void UpdateText(MinimapNotification notification)
        {
            notification.text = $"Выживший ({carrier.Distance(notification.target):F0} м.)";
        }

        public override void Dispose()
        {
            if (Disposed) return;
            _tails.Dispose();
            _tails = null;
            base.Dispose();
        }
    }
}
