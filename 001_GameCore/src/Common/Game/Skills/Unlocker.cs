/*
 * Gives a fixed bonus of 99999 to the survivor free property, and the skill value as a bonus to
 * the experience gained from freeing. No other property receives a bonus.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Skills
{
    public class Unlocker : BaseSkill, IPropertyBonusProperty
    {
        #region Overrides of SkillObject

        public ICell<float> GetPropertyBonus(CharacterPropertyEnum property)
        {
            switch (property)
            {
                case CharacterPropertyEnum.Survivor_free: {
                    return StaticCell<float>.Intern(99999f);
                }
                case CharacterPropertyEnum.Survivor_exp_bonus_free: {
                    return StaticCell<float>.Intern(skill.value);
                }
            }

            return null;
        }

        #endregion
    }
}
