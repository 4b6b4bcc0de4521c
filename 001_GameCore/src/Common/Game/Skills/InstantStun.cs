/*
 * Ties limited charges to the Hit ability, and also spends a charge on each critical successful
 * attack.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Multiplayer;

namespace GameCore.Common.Game.Skills
{
    public class InstantStun : ActiveSkill, IAllowProperty<IInstantStunProperty>
    {
        #region Overrides of SkillObject

        protected override void ActivateInner()
        {
            // Called first so that count is set and the ability hooks exist before the extra
            // listener.
            base.ActivateInner();
            if (!carrier.isServer) return;
            carrier.successAttack.Listen(hit => {
                // With no charges left, a critical hit changes nothing.
                if (count.value <= 0) return;
                if (hit == HitResultTypes.SuccessCritical) {
                    count.value--;
                }
            }).AddTo(carrier.tails);
        }

        protected override BaseAbility GetAbility()
        {
            return carrier.PlayerAbilities.GetAbility<Hit>(false);
        }
        #endregion
    }
}
