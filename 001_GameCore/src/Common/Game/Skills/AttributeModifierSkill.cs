/*
 * Provides a fixed float modifier to one named character attribute, or to all of them. The
 * attribute is resolved from the skill's sub-type and the carrier's role.
 */
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Skills
{
    public class AttributeModifierSkill : BaseSkill, IAttributeModifierProperty
    {
        #region Overrides of SkillObject

        private CharacterAttributeEnum _attribute;
        private ICell<float> _attributeModifier;

        public ICell<float> GetAttributeModifier(CharacterAttributeEnum attribute)
        {
            // Only a skill whose type is AttributeBonus gets past this check; any other type
            // returns null.
            if (skill.type != SkillType.AttributeBonus) return null;

            if (_attribute == CharacterAttributeEnum.NoAttribute)
            {
                // Cached after the first lookup, but the lookup repeats while the result stays
                // NoAttribute.
                _attribute = Config.Inst.GetAttributeByName(skill.subType, carrier.playerData.role);
            }
            if (attribute == _attribute || _attribute == CharacterAttributeEnum.AllAttributes)
            {
                // Unlike the bonus variant, the float value is kept whole, so 0.25 stays 0.25.
                return _attributeModifier ?? (_attributeModifier = StaticCell<float>.Intern(skill.value));
            }
            return null;
        }

        public override void Dispose()
        {
            if (Disposed) return;
            _attributeModifier.DisposeSafe(ref _attributeModifier);
            base.Dispose();
        }

        #endregion
    }
}
