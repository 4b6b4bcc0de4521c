/*
 * Lets the carrier damage a generator that is unrepaired and has repair progress left while the
 * level power is off, one strike every 1.5 seconds (0.5 prepare plus 1 cooldown). Each strike
 * first gives the carrier a recover of 1 through preRecover. BaseHit's flow then resolves the hit,
 * and because the default CheckHitResult is kept, the result computed on the server or a bot is
 * SuccessNormal, so every such strike lowers the generator's progress. Strikes repeat until
 * progress reaches zero, when the generator explodes and the status reports done.
 */
using System.Collections.Generic;
using System.Linq;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Multiplayer;
using GameCore.Tools;
using ZergRush;

namespace GameCore.Common.Game.Abilities
{
    public class BreakGenerator : BaseHit
    {
        public override bool needReturnAfterTriggerAnotherAbility { get { return true; } }
        public override bool mayReturnAfterTriggerThisAbility { get { return false; } }
        public override bool revertUIProgress { get { return true; } }
        public override bool remoteWalking { get { return true; } }

        public override float GetRecover()
        {
            return 1f;
        }

        protected override CharacterPropertyEnum Property
        {
            get { return CharacterPropertyEnum.Maniac_break_generator; }
        }

        protected override IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target, CellsGraph parentGraph = null)
        {
            return new BreakGeneratorTargetStatus(this, target, parentGraph);
        }

        public override bool repeatable { get { return true; } }
        public override bool needsStatusObject { get { return true; } }
        public override bool canBeCanceledFromJoystick { get { return true; } }

        public override float range { get { return 3f; } }
        public override float cooldown { get { return 1f; } }
        public override float prepare { get { return 0.5f; } }

        public override ICell<bool> IsSilent
        {
            // Cached on first read; true when the carrier has any silence property.
            get { return _isSilent ?? (_isSilent = carrier.GetPropertyAny<ISilenceProperty>(null)); }
        }

        protected override ICell<float> GetProgressCell(GameInstance target)
        {
            // Shows destruction rather than repair: a repair progress of 0.25 shows as 0.75.
            return ((Generator) target).repairProgress.Select(val => 1f - val);
        }

        protected override ICell<bool> Check_IsActive()
        {
            return StaticCell<bool>.Intern(true);
        }

        public BreakGenerator(AbilityData data) : base(data)
        {
            // Every strike starts by recovering the carrier by 1; this is set before the ability
            // ever runs.
            preRecover = 1f;
        }

        protected override void HitResult()
        {
            base.HitResult();
            // Skips damage for any other result, including one applied from elsewhere.
            if (_hit.value != HitResultTypes.SuccessNormal) return;
            var generator = (Generator) CurrentTargetStatus.value.Target;
            if (isServer || isBot)
            {
                // Damage per strike is PropertyPower divided by PropertyCost, e.g. power 0.2 and
                // cost 2 pass 0.1.
                generator.Hit(PropertyPower / PropertyCost, carrier);

                // At zero or below the generator explodes and progress is clamped to exactly 0,
                // which also makes the status report done.
                if (generator.repairProgress.value <= 0)
                {
                    carrier.PlayerStats.AddStat(GameCore.Common.Game.Stats.PlayerStat.ManiacGenerator, 1);
                    generator.Explode();
                    generator.repairProgress.value = 0f;
                }
            }
        }

        protected override List<GameInstance> CollectTargets()
        {
            // Every generator on the level is a candidate; the target status decides which ones
            // are usable.
            return level.generators.ConvertAll<Generator, GameInstance>(val => val);
        }

        public class BreakGeneratorTargetStatus : BaseAbilityTargetStatus
        {
            public BreakGeneratorTargetStatus(BaseAbility ability, GameInstance target, CellsGraph parentGraph = null) : base(ability, target, parentGraph)
            {
            }

            protected override ICell<bool> Check_IsTargetValid()
            {
                var generator = (Generator) Target;
                // Valid only while the generator is unrepaired, has progress above zero and the
                // level power is off; the second merge chains onto the result of the first.
                return generator.repaired
                    .MergeInGraph(UpdateGraph, generator.repairProgress, (repaired, repairProgress) => !repaired && repairProgress > 0)
                    .MergeInGraph(UpdateGraph, generator.level.powerOn, (previous, powerOn) => previous && !powerOn);
            }

            protected override ICell<bool> Check_IsDone()
            {
                var generator = (Generator) Target;
                // Done once progress reaches zero, which stops Process from repeating.
                return generator.repairProgress.MapInGraph(UpdateGraph, (repairProgress) => repairProgress <= 0);
            }

            protected override ICell<float> Check_Progress()
            {
                var generator = (Generator) Target;
                // Raw repair progress, unlike GetProgressCell, which inverts it.
                return generator.repairProgress;
            }
        }
    }
}
