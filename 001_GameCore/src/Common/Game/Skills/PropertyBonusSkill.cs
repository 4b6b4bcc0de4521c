/*
 * Gives the skill value as a bonus to exactly one property, resolved from the skill's sub-type and
 * the carrier's role. Unlike the attribute version, there is no match-all case.
 */
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Skills
{
    public class PropertyBonusSkill : BaseSkill, IPropertyBonusProperty
    {
        #region Overrides of SkillObject

        private CharacterPropertyEnum _property;
        private ICell<float> _propertyBonus;
        public ICell<float> GetPropertyBonus(CharacterPropertyEnum property)
        {
            // Skills whose type is not PropertyBonus never contribute.
            if (skill.type != SkillType.PropertyBonus) return null;

            // Looked up lazily and cached, but looked up again while it is still NoProperty.
            if (_property == CharacterPropertyEnum.NoProperty)
            {
                _property = Config.Inst.GetPropertyByName(skill.subType, carrier.playerData.role);
            }
            if (property == _property)
            {
                // The cell is created on the first match and returned for every match after that.
                return _propertyBonus ?? (_propertyBonus = StaticCell<float>.Intern(skill.value));
            }
            return null;
        }

        public override void Dispose()
        {
            if (Disposed) return;
            _propertyBonus.DisposeSafe(ref _propertyBonus);
            base.Dispose();
        }

        #endregion
    }
}
