/*
 * Lets the carrier see pain-scream events on the minimap by returning a constant true cell for
 * ScreamPain, and null for every other event type.
 */
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Skills
{
    public class Compassion : BaseSkill, ICanSeeEventProperty
    {
        #region Overrides of SkillObject

        public ICell<bool> GetCanSeeEventProperty(MinimapEvent eventType)
        {
            switch (eventType)
            {
                case MinimapEvent.ScreamPain: {
                    return StaticCell<bool>.Intern(true);
                }
            }

            return null;
        }

        #endregion
    }
}
