/*
 * Provides a fixed integer bonus to one named character attribute, or to all of them. The
 * attribute is resolved from the skill's sub-type and the carrier's role.
 */
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Skills
{
    public class AttributeBonusSkill : BaseSkill, IAttributeBonusProperty
    {
        #region Overrides of SkillObject

        private CharacterAttributeEnum _attribute;
        private ICell<int> _attributeBonus;
        public ICell<int> GetAttributeBonus(CharacterAttributeEnum attribute)
        {
            // Only skills of type AttributeBonus answer; for any other type this returns null.
            if (skill.type != SkillType.AttributeBonus) return null;

            // The config lookup is cached, but it is repeated on every call while the result is
            // still NoAttribute.
            if (_attribute == CharacterAttributeEnum.NoAttribute)
            {
                _attribute = Config.Inst.GetAttributeByName(skill.subType, carrier.playerData.role);
            }
            if (attribute == _attribute || _attribute == CharacterAttributeEnum.AllAttributes)
            {
                // The value is truncated to int and cached on first match, so 2.7 becomes a bonus
                // of 2.
                return _attributeBonus ?? (_attributeBonus = StaticCell<int>.Intern((int) skill.value));
            }
            return null;
        }

        public override void Dispose()
        {
            if (Disposed) return;
            _attributeBonus.DisposeSafe(ref _attributeBonus);
            base.Dispose();
        }

        #endregion
    }
}
