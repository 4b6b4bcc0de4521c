/*
 * Supplies a fixed modifier of -99999 for the wounded-steps time property and nothing for any
 * other property.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Skills
{
    public class Bandaging : BaseSkill, IPropertyModifierProperty
    {
        #region Overrides of SkillObject

        private ICell<float> _stepTimeModifier;
        private ICell<float> stepTimeModifier
        {
            // Created on first use and reused after that; the skill value is not read.
            get { return _stepTimeModifier ?? (_stepTimeModifier = StaticCell<float>.Intern(-99999f)); }
        }

        public ICell<float> GetPropertyModifier(CharacterPropertyEnum property)
        {
            switch (property)
            {
                case CharacterPropertyEnum.Survivor_steps_wounded_time: {
                    return stepTimeModifier;
                }
            }
            // Null means this skill does not touch the requested property.
            return null;
        }

        #endregion
    }
}
