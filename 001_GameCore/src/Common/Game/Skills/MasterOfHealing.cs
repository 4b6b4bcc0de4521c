/*
 * Gives a bonus of -9999 to the survivor hurt chance and no bonus to other properties, whatever
 * the skill value.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Skills
{
    public class MasterOfHealing : BaseSkill, IPropertyBonusProperty
    {
        #region Overrides of SkillObject

        public ICell<float> GetPropertyBonus(CharacterPropertyEnum property)
        {
            switch (property)
            {
                case CharacterPropertyEnum.Survivor_hurt_chance: {
                    return StaticCell<float>.Intern(-9999f);
                }
            }

            return null;
        }

        #endregion
    }
}
