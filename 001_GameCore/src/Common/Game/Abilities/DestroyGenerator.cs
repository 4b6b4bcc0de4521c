/*
 * Lets the carrier wreck repaired generators from level.generators while the level power is off.
 * The ability is active only when the carrier has an IAllowProperty<IDestroyGeneratorAction> whose
 * Allow is true and level.powerOn is false. The target status treats a generator as valid when it
 * is repaired and the power is off. It counts the generator as done once repaired turns false and
 * shows destroyProgress as progress. A server or bot hit calls HitDestroy. When destroyProgress
 * reaches 1, the code records a stat, calls Explode(false) and resets both progress cells to 0.
 */
using System.Collections.Generic;
using GameCore.Data.MapObjects;
using GameCore.Tools;
using ZergRush.ReactiveCore;
using GameCore.Data;
using GameCore.Multiplayer;
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Stats;

namespace GameCore.Common.Game.Abilities
{
    public class DestroyGenerator : BaseHit
    {
        public override bool needReturnAfterTriggerAnotherAbility => true;

        public override bool mayReturnAfterTriggerThisAbility => false;

        public override bool canBeCanceledFromJoystick => true;
        public override bool remoteWalking => true;

        public override float range => 3f;
        public override float cooldown => 1;
        public override float prepare => 0.5f;


        public override float GetRecover()
        {
            return 1;
        }

        public override ICell<bool> IsSilent => _isSilent ??= carrier.GetPropertyAny<ISilenceProperty>();

        public class DestroyGeneratorTargetStatus : BaseAbilityTargetStatus
        {
            public DestroyGeneratorTargetStatus(BaseAbility ability, GameInstance target,
                CellsGraph parentGraph = null) : base(ability, target, parentGraph)
            {
            }

            protected override ICell<bool> Check_IsTargetValid()
            {
                var generator = (Generator) Target;
                // destroyProgress is only a source that triggers recalculation; the value of the
                // first merge depends on repaired alone.
                return generator.repaired.MergeInGraph(UpdateGraph, generator.destroyProgress,
                        (repaired, destroyProgress) => repaired)
                    .MergeInGraph(UpdateGraph, generator.level.powerOn, (previous, powerOn) => previous && !powerOn);
            }

            protected override ICell<bool> Check_IsDone()
            {
                var generator = (Generator) Target;
                // Done as soon as repaired becomes false, whatever destroyProgress holds.
                return generator.repaired.MapInGraph(UpdateGraph, repaired => !repaired);
            }

            protected override ICell<float> Check_Progress()
            {
                var generator = (Generator) Target;
                return generator.destroyProgress;
            }
        }

        protected override IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target,
            CellsGraph parentGraph = null)
        {
            return new DestroyGeneratorTargetStatus(this, target, parentGraph);
        }


        public override bool repeatable => true;
        public override bool needsStatusObject => true;

        protected override ICell<bool> Check_IsActive()
        {
            // Needs an allowing property whose Allow is true, and the level power must be off.
            // Either failing deactivates the ability.
            return carrier.GetPropertyAny<IAllowProperty<IDestroyGeneratorAction>>(prop => prop.Allow.value)
                .Merge(level.powerOn, (allow, powerOn) => allow && !powerOn);
        }

        protected override ICell<float> GetProgressCell(GameInstance target)
        {
            return ((Generator) target).destroyProgress;
        }

        protected override CharacterPropertyEnum Property => CharacterPropertyEnum.Maniac_break_generator;

        public DestroyGenerator(AbilityData data) : base(data)
        {
            preRecover = 1;
        }

        protected override void HitResult()
        {
            base.HitResult();
            if (_hit.value != HitResultTypes.SuccessNormal) return;
            var generator = CurrentTargetStatus.value.Target as Generator;
            if (isServer || isBot)
            {
                // Only the server or a bot changes the generator, passing PropertyPower /
                // PropertyCost to HitDestroy.
                generator.HitDestroy(PropertyPower / PropertyCost, carrier);
                if (generator.destroyProgress.value >= 1)
                {
                    // In order: stat, Explode(false), then both progress cells reset to 0, so the
                    // next attempt starts from 0.
                    carrier.PlayerStats.AddStat(PlayerStat.ManiacGenerator, 1);
                    generator.Explode(false);
                    generator.repairProgress.value = 0;
                    generator.destroyProgress.value = 0;
                }
            }
        }

        protected override List<GameInstance> CollectTargets()
        {
            // A new list of every generator in the level is built on each call.
            return level.generators.ConvertAll(val => (GameInstance) val);
        }
    }
}
