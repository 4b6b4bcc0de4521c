/*
 * Lets a survivor repair generators while power is off. Every generator on the level is a target.
 * Its RepairTargetStatus reads the generator's repairProgress: below 1 is still repairable, and 1
 * or more is done. Exactly one of the two holds at any time.
 */
using System.Collections.Generic;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game.Abilities
{
    public class Repair : BaseProgressAbility
    {
        public override bool remoteWalking => true;

        public class RepairTargetStatus : BaseAbilityTargetStatus
        {
            public RepairTargetStatus(BaseAbility ability, GameInstance target, CellsGraph parentGraph = null)
                    : base(ability, target, parentGraph) { }


            protected override ICell<bool> Check_IsTargetValid()
            {
                var generator = (Generator) Target;
                // Validity is computed straight from progress rather than through IsDone. For
                // example, repairProgress 0.99 is valid and not done, while 1.0 flips both.
                return generator.repairProgress.MapInGraph(UpdateGraph, progress => progress < 1);
            }

            protected override ICell<bool>  Check_IsDone()
            {
                var generator = (Generator) Target;
                return generator.repairProgress.MapInGraph(UpdateGraph, progress => progress >= 1);
            }

            protected override ICell<float>  Check_Progress()
            {
                var generator = (Generator) Target;
                return generator.repairProgress;
            }
        }
        
        protected override IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target, CellsGraph parentGraph = null)
        {
            return new RepairTargetStatus(this, target, parentGraph);
        }

        /// <summary>
        /// Inverted power cell: repairing is possible only while level.powerOn is false. Once power
        /// comes on, Repair turns inactive while OpenGate turns active on the same cell.
        /// </summary>
        protected override ICell<bool> Check_IsActive() => level.powerOn.MapInGraph(UpdateGraph, on => !on);

        public override bool canBeCanceledFromJoystick => true;
        public override bool needsStatusObject => true;
        public override float range => 2;
        public override bool useTweenFillProgress => true;
        public override bool repeatable => true;
        protected override CharacterPropertyEnum Property => CharacterPropertyEnum.Survivor_repair;
        public override PlayerActivity activity => PlayerActivity.Repair;

        public Repair(AbilityData data) : base(data) { }
        
        protected override List<GameInstance> CollectTargets()
        {
            // Includes finished generators. Those are ruled out by their target status, not by
            // this list.
            return level.generators.ConvertAll(val => (GameInstance) val);
        }
        
        
    }
}
