using System;
using GameCore.Tools;

namespace GameCore.Data.MapObjects
{
    /// <summary>
    /// Survivors repair it to 1 (Repair, Survivor_repair), the maniac knocks repair progress back
    /// (BreakGenerator) or, once repaired, fills destroyProgress (DestroyGenerator). Repair
    /// progress grows on the server only, from the repairing actors.
    /// </summary>
    [Serializable]
    public class Generator : MapObject
    {
        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.MediumFrequency)]
        public GameInstanceStateProgress repairProgress = new GameInstanceStateProgress(GameInstanceStatePhase.Normal);

        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.MediumFrequency)]
        public GameInstanceStateProgress destroyProgress = new GameInstanceStateProgress(GameInstanceStatePhase.Normal);

        /// <summary>
        /// Sends whether players get a minimap notification of the explosion.
        /// </summary>
        [NonSerialized]
        public Stream<bool> explodeStream = new Stream<bool>();

        /// <summary>
        /// Sends the maniac whose hit landed.
        /// </summary>
        [NonSerialized]
        public Stream<PlayerObject> hitStream = new Stream<PlayerObject>();

        [NonSerialized]
        private ICell<bool> _repaired;

        [NonSerialized]
        private AbilityActors _repairActors;

        /// <summary>
        /// A generator is repaired exactly while its repair progress is full, so resetting the
        /// progress after an explosion makes it unrepaired again.
        /// </summary>
        public ICell<bool> repaired => _repaired ?? (_repaired = repairProgress.Map(progress => progress >= 1));

        private AbilityActors repairActors =>
            _repairActors ?? (_repairActors = GetAbilityActors(CharacterPropertyEnum.Survivor_repair));

        public override GameInstanceType GetInstanceType() => GameInstanceType.Generator;

        /// <summary>
        /// The maniac's hit takes power off the repair progress.
        /// </summary>
        public void Hit(float power, PlayerObject carrier)
        {
            repairProgress.value -= power;
            hitStream.Send(carrier);
        }

        /// <summary>
        /// The maniac's hit on a repaired generator adds power to the destroy progress.
        /// </summary>
        public void HitDestroy(float power, PlayerObject carrier)
        {
            destroyProgress.value += power;
            hitStream.Send(carrier);
        }

        /// <summary>
        /// Only announces the explosion; the callers reset the progress themselves. Clients call it
        /// when the server's ExplodeEvent arrives.
        /// </summary>
        public void Explode(bool notify = true)
        {
            explodeStream.Send(notify);
        }

        /// <summary>
        /// On the server, each repairer's share also feeds the repairer's repair tracker, which
        /// rolls Survivor_explosion_chance as the progress grows (see OnActorAdded). Nothing is
        /// repaired once the power is on, like Repair, which is inactive then: power needs exactly
        /// generatorsNeeded repaired, so another one finished in the same tick would turn it off.
        /// </summary>
        public override void Update(float delta)
        {
            if (Disposed) return;
            if (level.Disposing) return;

            base.Update(delta);

            if (!isServer) return;
            if (repairProgress.value >= 1 || level.powerOn.value) return;

            repairProgress.value += ActorsProgress(repairActors, delta,
                (player, share) => player.repairProgressTracker.value += share);
        }

        protected override void OnActorAdded(PlayerObject player, CharacterPropertyEnum property)
        {
            base.OnActorAdded(player, property);

            if (isServer && property == CharacterPropertyEnum.Survivor_repair)
                player.repairProgressTracker.Subscribe(RepairFailed);
        }

        protected override void OnActorRemoved(PlayerObject player, CharacterPropertyEnum property)
        {
            base.OnActorRemoved(player, property);

            if (isServer && property == CharacterPropertyEnum.Survivor_repair)
                player.repairProgressTracker.Unsubscribe();
        }

        /// <summary>
        /// A failed repair roll blows the generator up with a notification; the progress made so
        /// far is kept.
        /// </summary>
        void RepairFailed(PlayerObject player)
        {
            Explode(true);
        }

        public override void Dispose()
        {
            if (Disposed) return;

            _repairActors = null;
            _repaired.DisposeSafe(ref _repaired);
            explodeStream.DisposeSafe(ref explodeStream);
            hitStream.DisposeSafe(ref hitStream);

            base.Dispose();
        }
    }
}
