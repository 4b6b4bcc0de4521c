/*
 * Turns a skill config entry into a new BaseSkill instance and stores the config on it. Bonus and
 * modifier types map to fixed classes. Active and passive types are created by name through
 * reflection, and any type that matches no case returns null.
 */
using System;

using GameCore.Tools;
using GameCore.Data;

namespace GameCore.Common.Game.Skills
{
	public static class SkillFactory
	{
		private static object sync = new object();

		public static BaseSkill CreateSkill(CharacterSkillData skillData)
		{
			lock (sync)
			{
				BaseSkill skill = null;
				switch (skillData.type)
				{
					case SkillType.AttributeBonus:
						skill = new AttributeBonusSkill();
						break;
					case SkillType.AttributeModifier:
						skill = new AttributeModifierSkill();
						break;
					case SkillType.PropertyModifier:
						skill = new PropertyModifierSkill();
						break;
					case SkillType.PropertyBonus:
						skill = new PropertyBonusSkill();
						break;
					case SkillType.ActiveSkill:
					case SkillType.PassiveSkill:
						// The subtype string is appended to this namespace to form the class name.
						// An unknown name throws instead of returning null.
						skill = ReflectionUtil.Instantiate<BaseSkill>("GameCore.Common.Game.Skills." + skillData.subType);
						if (skill == null) throw new Exception("No skill with name [" + skillData.subType + "] found");
						break;
				}

				if (skill!=null)
				{
					skill.skill = skillData;
				}
				return skill;
			}
		}
	}
}
