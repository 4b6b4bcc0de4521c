/*
 * Skill kinds numbered from 1, so AttributeBonus is 1 and PropertyBonus is 7.
 */
namespace GameCore.Data
{
	public enum SkillType
	{
		AttributeBonus = 1,
		AttributeModifier,
		PropertyModifier,
		Item,
		ActiveSkill,
		PassiveSkill,
		PropertyBonus,
	}
}
