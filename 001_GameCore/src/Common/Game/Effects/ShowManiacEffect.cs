/*
 * On the server, makes the first maniac's position ignore range and marks it dirty and known for
 * the carrier's actor number; cancel turns range back on. Locally, it sends the carrier a compass
 * minimap notification that targets a maniac. Three subscriptions held in _tails keep the
 * notification's position and distance label current until local cancel or Dispose.
 */
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Effects
{
    public class ShowManiacEffect : BaseEffect
    {
        private ConnectionCollector _tails = new ConnectionCollector();

        public override EffectType effectType
        {
            get { return EffectType.ShowManiac; }
        }

        protected override void OnServerStart()
        {
            base.OnServerStart();
            var maniacObj = carrier.level.maniacs[0];
            maniacObj.position.IgnoreRange = true;
            // Marking the position dirty and known only for the carrier's actor number ties the
            // reveal to that one player.
            maniacObj.position.SetDirty(carrier.playerData.actorNr, true);
            maniacObj.position.SetKnown(carrier.playerData.actorNr, true);
        }

        protected override void OnServerCancel()
        {
            base.OnServerCancel();
            var maniacObj = carrier.level.maniacs[0];
            maniacObj.position.IgnoreRange = false;
        }

        protected override void OnLocalStart()
        {
            var maniac = carrier.level.maniacs.FirstMatch(null);
            var notification = new MinimapNotification
            {
                minimapEvent = MinimapEvent.Compass,
                target = maniac
            };

            active.ListenUpdates(val =>
            {
                if (!val) notification.time = 0;
            }).AddTo(_tails);
            carrier.position.ListenUpdates(val =>
            {
                UpdateText(notification);
            }).AddTo(_tails);
            // Target moves copy the new position into the notification and refresh the label.
            // Carrier moves only refresh the label.
            notification.target.Position.Bind(val =>
            {
                notification.position = val;
                UpdateText(notification);
            }).AddTo(_tails);

            carrier.SendNotification(notification);
        }

        private void UpdateText(MinimapNotification notification)
        {
            // F0 rounds the distance to a whole number in the label text.
            notification.text = $"Маньяк ({carrier.Distance(notification.target):F0} м.)";
        }

        protected override void OnLocalCancel()
        {
            if (!IsLocal) return;
            _tails.Dispose();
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
