/*
 * Lets the carrier hit doors from level.doors until they are destroyed. The target status treats a
 * door as valid while it is neither destroyed nor open. It counts the door as done once destructed
 * is set, and it shows progress as 1 - hp. Its visibility check masks with
 * AbilityBlockWithoutDoors, so blocking outside that mask does not stop targeting. CheckHitResult
 * allows a hit only on a closed door within range. On success the server or a bot calls Door.Hit
 * and records a ManiacDoor stat when the door ends up destroyed. Every instance then sends
 * hitStream.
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
    public class BreakDoor : BaseHit
    {
        public override bool needReturnAfterTriggerAnotherAbility => true;
        public override bool mayReturnAfterTriggerThisAbility => false;
        public override bool remoteWalking => true;
        public override float range => 2.5f;
        public override float cooldown => 1;
        public override float prepare => 0.5f;

        public override float GetRecover()
        {
            return 1;
        }

        protected override CharacterPropertyEnum Property => CharacterPropertyEnum.Maniac_break_door;

        public override ICell<bool> IsSilent => _isSilent ??= carrier.GetPropertyAny<ISilenceProperty>();

        public class BreakDoorTargetStatus : BaseAbilityTargetStatus
        {
            public BreakDoorTargetStatus(BaseAbility ability, GameInstance target, CellsGraph parentGraph = null) : base(ability, target, parentGraph)
            {
            }

            protected override ICell<bool> Check_IsTargetValid()
            {
                var door = (Door)Target;
                // Both cells feed the merge. An opened door is invalid even at full hp, and a
                // destroyed one is invalid even if closed.
                return door.destructed.MergeInGraph(UpdateGraph, door.opened, (destr, opened) => !destr && !opened);
            }

            protected override ICell<bool> Check_IsDone()
            {
                var door = (Door)Target;
                return door.destructed.MapInGraph(UpdateGraph, dest => dest);
            }

            protected override ICell<float> Check_Progress()
            {
                var door = (Door)Target;
                // Inverts hp, so an hp of 0.75 shows as progress 0.25. This reads as a 0..1
                // fraction only when hp is on that scale.
                return door.hp.MapInGraph(UpdateGraph, val => 1 - val);
            }

            public override ICell<bool> IsTargetVisiblilityValid
            {
                get
                {
                    // Built lazily on first read and then cached, so later reads share one cell.
                    if (_isTargetVisiblilityValid == null)
                    {
                        if (Target != Ability.carrier)
                        {
                            // Visible when no bit of AbilityBlockWithoutDoors is set in the
                            // visibility value. Bits outside that mask do not block.
                            _isTargetVisiblilityValid = Ability.carrier.level.LevelVisibility.GetVisibilityCell(Ability.carrier, Target).Map(visibility => (visibility & VisibilityBlock.AbilityBlockWithoutDoors) == 0);
                        }
                        else
                        {
                            // A carrier targeting itself always counts as visible.
                            _isTargetVisiblilityValid = StaticCell<bool>.Intern(true);
                        }
                    }

                    return _isTargetVisiblilityValid;
                }
            }
        }
        
        protected override IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target, CellsGraph parentGraph = null)
        {
            return new BreakDoorTargetStatus(this, target, parentGraph);
        }
        
        public override bool repeatable => true;
        public override bool needsStatusObject => true;
        public override bool canBeCanceledFromJoystick => true;

        protected override ICell<bool> Check_IsActive()
        {
            return StaticCell<bool>.Intern(true);
        }

        public BreakDoor(AbilityData data) : base(data)
        {
            preRecover = 1;
        }

        public override HitResultTypes CheckHitResult(GameInstance target)
        {
            // This is a direct cast, so the null check below only covers a null target.
            var door = (Door) target;
            if (door == null) return HitResultTypes.MissRange;

            // Success needs all three: the door is not open, a current target status exists, and
            // that status reports the target within available range. Otherwise the result is
            // MissRange.
            if (!door.opened.value && CurrentTargetStatus.value != null &&
                CurrentTargetStatus.value.IsTargetWithinAvailableRange.value) return HitResultTypes.SuccessNormal;
        
            return HitResultTypes.MissRange;
        }

        protected override void HitResult()
        {
            base.HitResult();
            if (_hit.value != HitResultTypes.SuccessNormal) return;
            var door = CurrentTargetStatus.value.Target as Door;

            if (isServer || isBot)
            {
                // Only the server or a bot changes the door, passing PropertyPower / PropertyCost
                // to Door.Hit.
                door.Hit(PropertyPower / PropertyCost, carrier);
                if (door.destructed.value)
                {
                    // The stat is added on the hit after which destructed reads true.
                    carrier.PlayerStats.AddStat(PlayerStat.ManiacDoor, 1);
                }
            }


            // Sits outside the server or bot block, so every instance sends it, but only after a
            // SuccessNormal hit.
            door.hitStream.Send(carrier);
        }

        protected override List<GameInstance> CollectTargets()
        {
            // A new list of every door in the level is built on each call.
            return level.doors.ConvertAll(val => (GameInstance) val);
        }
    }
}
