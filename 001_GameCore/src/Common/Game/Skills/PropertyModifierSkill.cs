/*
 * Gives the skill value as a modifier to exactly one property, resolved from the skill's sub-type
 * and the carrier's role. Every other property gets null.
 */
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Skills
{
    public class PropertyModifierSkill : BaseSkill, IPropertyModifierProperty
    {
        #region Overrides of SkillObject

        private CharacterPropertyEnum _property;
        private ICell<float> _propertyModifier;

        public ICell<float> GetPropertyModifier(CharacterPropertyEnum property)
        {
            // Skills whose type is not PropertyModifier never contribute.
            if (skill.type != SkillType.PropertyModifier) return null;

            if (_property == CharacterPropertyEnum.NoProperty)
            {
                // Resolved once on the first call and kept, unless the lookup yields NoProperty,
                // in which case it is tried again.
                _property = Config.Inst.GetPropertyByName(skill.subType, carrier.playerData.role);
            }
            if (property == _property)
            {
                // The float value is kept unchanged and cached for later matches.
                return _propertyModifier ?? (_propertyModifier = StaticCell<float>.Intern(skill.value));
            }
            return null;
        }

        public override void Dispose()
        {
            if (Disposed) return;
            _propertyModifier.DisposeSafe(ref _propertyModifier);
            base.Dispose();
        }

        #endregion
    }
}
