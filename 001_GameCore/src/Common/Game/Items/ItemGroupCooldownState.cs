/*
 * Runs the countdown for one item group. StartCooldown records the total and the remaining time,
 * and Update subtracts elapsed time down to zero. After InitServer, the remaining value is copied
 * into CooldownSync only when it starts or reaches zero, so values in between are not written
 * there. After InitClient, CooldownSync is copied back into Cooldown, and local Update calls then
 * count down from that value.
 */
using System;
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Items
{
    public class ItemGroupCooldownState : GameInstanceStateComplex
    {
        private bool _update;

        public ItemGroupTypes Key;

        private ConnectionCollector _connections = new ConnectionCollector();
        public GameInstanceState<float> TotalCooldown = new GameInstanceState<float>(GameInstanceStatePhase.Normal);
        public GameInstanceState<float> CooldownSync = new GameInstanceState<float>(GameInstanceStatePhase.Normal);
        public Cell<float> Cooldown = new Cell<float>();
        private ICell<float> _cooldownPart;

        public ItemGroupCooldownState(ItemGroupTypes key) : base(GameInstanceStatePhase.Normal)
        {
            Key = key;
        }

        public void InitServer()
        {
            Cooldown.Bind(cd =>
            {
                // For example, after StartCooldown(10) the value 10 equals the total and is
                // written. Ticks such as 9.98 are skipped, and the final 0 is written.
                if (cd == 0 || cd == TotalCooldown.value)
                    CooldownSync.value = cd;
            }).AddTo(_connections);
        }

        public void InitClient()
        {
            CooldownSync.Bind(cd =>
            {
                Cooldown.value = cd;
            }).AddTo(_connections);
        }

        /// <summary>
        /// TotalCooldown is assigned before Cooldown so that the server binding compares the new
        /// cooldown with the new total. In the other order the start value would not match the old
        /// total and would not be written to CooldownSync.
        /// </summary>
        public void StartCooldown(float cooldown)
        {
            TotalCooldown.value = cooldown;
            Cooldown.value = cooldown;
        }

        public void Update(float deltaTime)
        {
            if (Disposed)
                return;

            if (Cooldown.value > 0)
            {
                var newCooldown = Cooldown.value - deltaTime;
                // Clamping keeps a large delta from going negative. For example, 0.01 minus 0.016
                // becomes 0, which is exactly the value the server binding writes.
                Cooldown.value = Math.Max(0, newCooldown);
            }
        }

        public override void Dispose()
        {
            if (Disposed)
                return;

            base.Dispose();
        }

        /// <summary>
        /// Built on first access and then reused. It is the fraction of time left: a cooldown of 3
        /// with a total of 12 gives 0.25. A non-positive remaining time or total gives 0, which
        /// also avoids dividing by zero.
        /// </summary>
        public ICell<float> CooldownPart => _cooldownPart ?? (_cooldownPart = Cooldown.Merge(TotalCooldown,
                                                (cd, total) =>
                                                    cd <= 0 || total <= 0 ? 0 : cd / total));
    }
}
