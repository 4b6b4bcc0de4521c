/*
 * An automatic strike on survivors within 3.5 units and a 90 degree arc in front of the carrier,
 * repeating every 2.5 seconds (0.5 prepare plus 2 cooldown). On the server or a bot,
 * CheckHitResult picks a result in order. A missing target, a target outside the sector, a stunned
 * carrier or an invisible target each give a range miss; then comes a dodge roll, then a critical
 * check, and otherwise a normal hit. HitResult turns the result, computed or received, into
 * attack, damage and stat events, and the carrier recovers by PropertyPower after each strike
 * except on a remote copy. HitTargetStatus supplies the range, angle and validity cells that gate
 * both triggering and the hit.
 */
using System.Collections.Generic;
using GameCore.Data;
using GameCore.Data.Info;
using GameCore.Data.MapObjects;
using GameCore.Multiplayer;
using GameCore.Tools;
using ZergRush;

namespace GameCore.Common.Game.Abilities
{
    public class Hit : BaseHit
    {
        /// <summary>
        /// Created in Activate from the level random, so CheckHitResult needs Activate to have run
        /// first.
        /// </summary>
        private BalancedChanceChecker _dodgeChanceChecker;
        public override bool standingUsing { get { return false; } }

        protected override bool _hasPostRecover
        {
            get { return true; }
        }
        public override bool needReturnAfterTriggerAnotherAbility
        {
            get { return false; }
        }
        public override bool mayReturnAfterTriggerThisAbility { get { return false; } }

        public override bool isAuto
        {
            get { return true; }
        }

        public override float GetRecover()
        {
            return PropertyPower;
        }

        protected override CharacterPropertyEnum Property
        {
            get { return CharacterPropertyEnum.Maniac_hit_recover_time; }
        }

        public override float range { get { return 3.5f; } }
        public override float cooldown { get { return 2f; } }
        public override float prepare { get { return 0.5f; } }

        public float angle
        {
            get { return 90; }
        }

        protected override IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target, CellsGraph parentGraph = null)
        {
            return new HitTargetStatus(this, target, parentGraph);
        }

        protected override ICell<bool> Check_IsActive()
        {
            return StaticCell<bool>.Intern(true);
        }

        public Hit(AbilityData data) : base(data) { }

        /// <summary>
        /// Range-type misses are checked before the dodge roll, so a target outside the sector
        /// never uses up a roll.
        /// </summary>
        public override HitResultTypes CheckHitResult(GameInstance target)
        {
            if (target == null || CurrentTargetStatus.value == null) return HitResultTypes.MissRange;
            if (!((HitTargetStatus)CurrentTargetStatus.value).InAvailableSector.value) return HitResultTypes.MissRange;
            if (carrier.expectingBeStunned.value || carrier.PlayerEffects.GrenadeStunEffect.active.value)
                return HitResultTypes.MissRange;
            var player = (PlayerObject) target;
            if (player.PlayerProperties.invisibility.value)
                return HitResultTypes.MissRange;
            // The survivor's dodge chance goes to the checker created in Activate; a true roll
            // means a dodge.
            var chance = player.GetProperty(CharacterPropertyEnum.Survivor_dodge_chance).value;
            if (_dodgeChanceChecker.Roll(chance))
                return HitResultTypes.MissDodge;
            if (CheckInstant(carrier, player))
                return HitResultTypes.SuccessCritical;
            return HitResultTypes.SuccessNormal;
        }

        public override void Activate(PlayerObject carrier, CellsGraph parentGraph)
        {
            base.Activate(carrier, parentGraph);
            // Created again on each activation from the level's random source.
            _dodgeChanceChecker = carrier.level.random.CreateChanceChecker(1.5f);
        }

        protected override void HitResult()
        {                
            // The base fills _hit on the server or bots; on clients _hit already holds the result
            // applied through ApplyHitResult.
            base.HitResult();
            var player = (PlayerObject) CurrentTargetStatus.value.Target;
            // A range miss only informs the carrier; a dodge also tells the target it was
            // attacked.
            if (_hit.value == HitResultTypes.MissDodge || _hit.value == HitResultTypes.MissRange)
            {
                carrier.successAttack.Send(_hit.value);
                if (_hit.value == HitResultTypes.MissDodge) player.attackedStream.Send(_hit.value);
            }
            else
            {
                carrier.PlayerStats.AddStat(GameCore.Common.Game.Stats.PlayerStat.ManiacHit, 1);
                // instant is true only for SuccessCritical.
                carrier.hitStream.Send(new HitInfo(){target = player, damage = true, instant = _hit.value == HitResultTypes.SuccessCritical});
                player.damageStream.Send(DamageType.Blood);
                carrier.successAttack.Send(_hit.value);
                player.attackedStream.Send(_hit.value);
            }
        }

        private bool CheckInstant(PlayerObject maniac, PlayerObject survivor)
        {
            // Any allowed instant-stun property forces a critical; otherwise the chance is
            // Maniac_critical minus Survivor_critical_avoid, e.g. 0.3 - 0.1 = 0.2, which succeeds
            // when a draw from 0 to 1 is at most 0.2.
            var hasInstant = maniac.GetPropertyAny<IAllowProperty<IInstantStunProperty>>(prop => prop.Allow.value);
            if (hasInstant.value) return true;

            var maniacInstantValue = maniac.GetProperty(CharacterPropertyEnum.Maniac_critical);
            var survivorInstantAvoid = survivor.GetProperty(CharacterPropertyEnum.Survivor_critical_avoid);
            var fixedChance = maniacInstantValue.value - survivorInstantAvoid.value;

            // A chance of zero or below never gives a critical, and the random draw is skipped.
            if (fixedChance <= 0) return false;

            return level.random.GetRandomFromRange(0f, 1f) <= fixedChance;
        }

        protected override List<GameInstance> CollectTargets()
        {
            return level.survivors.ConvertAll<PlayerObject, GameInstance>(val => val);
        }

        public class HitTargetStatus : BaseAbilityTargetStatus
        {
            protected ICell<float> _direction;
            protected ICell<bool> _inAvailableAngle;
            protected ICell<bool> _inAvailableSector;

            public HitTargetStatus(BaseAbility ability, GameInstance target, CellsGraph parentGraph = null) : base(ability, target, parentGraph)
            {
            }

            protected override ICell<bool> Check_IsTargetWithinAvailableRange()
            {
                var cell = new Cell<bool>();

                // Evaluated on each distance change with the previous and current distance.
                // Because && binds before ||, the result is true when the current distance is
                // within range, or when the previous one was and CheckState for Locked and Dead is
                // false. E.g. range 3.5, previous 3.4, now 3.8, target Normal: true for this step.
                // The subscription is tied to the carrier's tails.
                Ability.carrier.level.LevelDistances.GetDistanceCell(Ability.carrier, Target).BindHistoric((prev, now) =>
                {
                    cell.value =
                        !((PlayerObject) Target).CheckState(PlayerState.Locked, PlayerState.Dead)
                        && prev <= Ability.range
                        || now <= Ability.range;
                }).AddTo(Ability.carrier.tails);

                return cell;
            }

            protected override ICell<bool> Check_IsTargetValid()
            {
                var player = (PlayerObject) Target;
                // Recomputed whenever state or invisibility changes; valid only for a visible
                // target in the Normal or Wounded state.
                return CellReactiveApi.MergeInGraph(player.state, UpdateGraph,
                    player.PlayerProperties.invisibility,
                    (state, invis) => (!invis && player.CheckState(PlayerState.Normal, PlayerState.Wounded)));
            }

            protected override ICell<bool> Check_IsDone()
            {
                // Only SuccessNormal marks done; misses and SuccessCritical leave it false.
                return ((BaseHit) Ability).hit.Map(val => val == HitResultTypes.SuccessNormal);
            }

            public virtual ICell<float> Direction
            {
                get
                {
                    // A target on the carrier's own spot has no direction of its own: it lies the way the
                    // carrier faces.
                    return _direction ?? (_direction = Target.Position.Merge(Ability.carrier.Position, Ability.carrier.rotation,
                        (target, carrier, rotation) => target == carrier ? rotation : carrier.Direction(target)));
                }
            }

            public virtual ICell<bool> InAvailableAngle
            {
                get
                {
                    if (_inAvailableAngle != null) return _inAvailableAngle;
                    // Half of the 90 degree arc, so 45 degrees on each side of the direction to
                    // the target.
                    var angle = ((Hit) Ability).angle / 2f;
                    return _inAvailableAngle = Direction.Merge(Ability.carrier.rotation, (dir, rot) =>
                    {
                        float _rot = rot;
                        float _dir = dir;
                        var start = (float) (_dir - angle);
                        var end = (float) (_dir + angle);

                        // Tries the rotation shifted by whole turns from -720 to +720, so angles
                        // on either side of the wrap still match; e.g. direction 350 gives
                        // 305..395, and rotation 10 matches as 370.
                        for (int i = -2, imax = 2; i <= imax; i++)
                        {
                            var a = _rot + 360 * i;
                            if (a >= start && a <= end) return true;
                        }

                        return false;
                    });
                }
            }

            public virtual ICell<bool> InAvailableSector
            {
                get
                {
                    // Cached; true only when the target is both within range and inside the arc.
                    return _inAvailableSector ??
                           (_inAvailableSector = IsTargetWithinAvailableRange.Merge(InAvailableAngle,
                               (range, angle) => range && angle));
                }
            }

            protected override ICell<bool> Check_CanTrigger()
            {
                // Adds the sector requirement to the base trigger conditions within the same
                // update graph.
                return CellReactiveApi.MergeInGraph(base.Check_CanTrigger(), UpdateGraph, InAvailableSector, (prev, sector) => prev && sector);
            }
        }
    }
}
