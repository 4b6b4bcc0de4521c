/*
 * Gives a bonus of -99999 to the survivor pain-scream chance and no bonus to anything else,
 * whatever the skill value.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Skills
{
    public class Fortitude : BaseSkill, IPropertyBonusProperty
    {
        #region Overrides of SkillObject

        public ICell<float> GetPropertyBonus(CharacterPropertyEnum property)
        {
            switch (property)
            {
                case CharacterPropertyEnum.Survivor_pain_scream_chance: {
                    return StaticCell<float>.Intern(-99999f);
                }
            }
            return null;
        }

        #endregion
    }
}
