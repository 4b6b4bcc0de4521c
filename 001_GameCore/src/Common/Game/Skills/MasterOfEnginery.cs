/*
 * Gives a bonus of -99999 to the survivor explosion chance and no bonus to other properties,
 * whatever the skill value.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Skills
{
    public class MasterOfEnginery : BaseSkill, IPropertyBonusProperty
    {
        #region Overrides of SkillObject

        public ICell<float> GetPropertyBonus(CharacterPropertyEnum property)
        {
            switch (property)
            {
                case CharacterPropertyEnum.Survivor_explosion_chance: {
                    return StaticCell<float>.Intern(-99999f);
                }
            }
            return null;
        }

        #endregion
    }
}
