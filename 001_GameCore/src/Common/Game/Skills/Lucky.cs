/*
 * Supplies the skill value as a modifier for the survivor item-chance property and null for all
 * others. A new interned cell is requested on each call.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Skills
{
    public class Lucky : BaseSkill, IPropertyModifierProperty
    {
        #region Overrides of SkillObject

        public ICell<float> GetPropertyModifier(CharacterPropertyEnum property)
        {
            switch (property)
            {
                case CharacterPropertyEnum.Survivor_item_chance: {
                    return StaticCell<float>.Intern(skill.value);
                }
            }
            return null;
        }

        #endregion
    }
}
