/*
 * Supplies a fixed modifier of -99999 for the survivor steps-time property and ignores the skill
 * value.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Skills
{
    public class CoverUpTheTracks : BaseSkill, IPropertyModifierProperty
    {
        #region Overrides of SkillObject

        private ICell<float> _stepTimeModifier;
        private ICell<float> stepTimeModifier
        {
            // Created once on first request and then returned for every later request.
            get { return _stepTimeModifier ?? (_stepTimeModifier = StaticCell<float>.Intern(-99999f)); }
        }
        public ICell<float> GetPropertyModifier(CharacterPropertyEnum property)
        {
            switch (property)
            {
                case CharacterPropertyEnum.Survivor_steps_time: {
                    return stepTimeModifier;
                }
            }
            // Any other property gets null, meaning no modifier.
            return null;
        }
        #endregion
    }
}
