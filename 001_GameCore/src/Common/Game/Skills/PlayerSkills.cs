/*
 * Builds a player's skills from character config, keeping only the highest unlocked step in each
 * skill group. Each skill is interned as a cell and added as a state. The query methods then
 * combine, for one attribute, property or minimap event, the cells of every skill that implements
 * the matching interface into one merged cell. Each result is cached by key on first request and
 * built from the skills present at that moment, so Start must run before any query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Common.Game.Skills;
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Skills
{
	public class PlayerSkills : GameInstanceStateComplex, IDisposable
	{
		public PlayerObject Player { get; private set; }

		private Dictionary<Type, object> _propertyCarriers = new Dictionary<Type, object>();

		private Dictionary<CharacterAttributeEnum, ICell<int>> _attributeBonusCache = new Dictionary<CharacterAttributeEnum, ICell<int>>();
		private Dictionary<CharacterAttributeEnum, ICell<float>> _attributeModifierCache = new Dictionary<CharacterAttributeEnum, ICell<float>>();

		private Dictionary<CharacterPropertyEnum, ICell<float>> _propertyBonusCache = new Dictionary<CharacterPropertyEnum, ICell<float>>();
		private Dictionary<CharacterPropertyEnum, ICell<float>> _propertyModifierCache = new Dictionary<CharacterPropertyEnum, ICell<float>>();

		private Dictionary<MinimapEvent, ICell<bool>> _canSeeEventPropertyCache = new Dictionary<MinimapEvent, ICell<bool>>();
		
		private List<ICell<BaseSkill>> _skills = new List<ICell<BaseSkill>>();

		public bool IsServer { get { return Player.isServer; } }
		public bool IsLocal { get { return Player.isLocal; } }
		public bool IsRemote { get { return Player.isRemote; } }

		public PlayerSkills(PlayerObject player) : base(GameInstanceStatePhase.Normal)
		{
			Player = player;
		}

		public void Start()
		{
			// The config is indexed by character id. The skills list is read at indices 1 through
			// skillLevel inclusive, so it must hold an entry at each of them.
			var skillConfig = Config.Inst.Characters[Player.playerData.characterId].skills;
			var skillsByGroup = new Dictionary<int, CharacterSkillData>();

			// A later level replaces an earlier one in the same group. Example: levels 1 (group
			// 1), 2 (group 2) and 3 (group 1) leave group 1 at step 3 and group 2 at step 2.
			for (var i = 1; i <= Player.playerData.skillLevel; i++)
			{
				var skillData = skillConfig[i];
				if (skillsByGroup.ContainsKey(skillData.group))
				{
					skillsByGroup[skillData.group] = skillData;	// need to swap one skill step data with another
				}
				else
				{
					skillsByGroup.Add(skillData.group, skillData);	// add next skill step to list of skills
				}
			}
			
			foreach (var skillData in skillsByGroup)
			{
				var newSkill = SkillFactory.CreateSkill(skillData.Value);
				// The factory returns null for skill types it does not map, and those are skipped.
				if(newSkill == null) continue;
				newSkill.Init(Player);
				newSkill.Activate();
				// The interned cell is what the query methods read and what Dispose disposes.
				_skills.Add(StaticCell<BaseSkill>.Intern(newSkill));
				newSkill.UpdateFrequency = StateUpdateFrequency.HighFrequency;
				newSkill.TargetType = StateTargetTypes.All;
				this.AddState(newSkill);
			}
		}

		public IEnumerable<ICell<TPropertyInterface>> GetPropertyCarriers<TPropertyInterface>() where TPropertyInterface : class, IPropertyCarrier
		{
			if (!_propertyCarriers.ContainsKey(typeof(TPropertyInterface)))
			{
				var carriers = new List<ICell<TPropertyInterface>>();
				foreach (var skill in _skills)
				{
					// Adds one mapped cell per skill, including skills that do not implement the
					// interface, which map to null. The mapping is also given that interface's
					// cell-property getters from PropertyUtils.
					carriers.Add(skill.MapWithDeepCells(item => item as TPropertyInterface, PropertyUtils.GetInterfacesCellProperties<TPropertyInterface>(Player.level)));
				}
				_propertyCarriers.Add(typeof(TPropertyInterface), carriers);
			}
			// The list was stored as object, so it is cast back here to the type it was created
			// with.
			return (List<ICell<TPropertyInterface>>) _propertyCarriers[typeof(TPropertyInterface)];
		}

		public ICell<int> GetAttributeBonus(CharacterAttributeEnum attribute)
		{
			if (!_attributeBonusCache.ContainsKey(attribute))
			{
				var cells = new List<ICell<int>>();
				foreach (var skill in _skills)
				{
					// Each skill's current value is read once, when the cache entry is built.
					var skillData = skill.value;
					var attrProp = skillData as IAttributeBonusProperty;
					if (attrProp == null)
						continue;

					var cell = attrProp.GetAttributeBonus(attribute);
					// A skill that implements the interface may still return null for this
					// attribute; that skill adds nothing to the sum.
					if (cell != null)
					{
						cells.Add(cell);
					}
				}
				// The collected cells are summed into one cell, which is cached and returned for
				// every later call with this attribute.
				_attributeBonusCache.Add(attribute, cells.ToArray().MergeSum());
			}
			return _attributeBonusCache[attribute];
		}

		public ICell<float> GetAttributeModifier(CharacterAttributeEnum attribute)
		{
			if (!_attributeModifierCache.ContainsKey(attribute))
			{
				var cells = new List<ICell<float>>();
				foreach (var skill in _skills)
				{
					var skillData = skill.value;
					var attrProp = skillData as IAttributeModifierProperty;
					if (attrProp == null)
						continue;

					var cell = attrProp.GetAttributeModifier(attribute);
					if (cell != null)
					{
						cells.Add(cell);
					}
				}
				_attributeModifierCache.Add(attribute, cells.ToArray().MergeSum());
			}
			return _attributeModifierCache[attribute];
		}

		public ICell<float> GetPropertyBonus(CharacterPropertyEnum property)
		{
			if (!_propertyBonusCache.ContainsKey(property))
			{
				var cells = new List<ICell<float>>();
				foreach (var skill in _skills)
				{
					var skillData = skill.value;
					var prop = skillData as IPropertyBonusProperty;
					if (prop == null)
						continue;

					var cell = prop.GetPropertyBonus(property);
					if (cell != null)
					{
						cells.Add(cell);
					}
				}
				_propertyBonusCache.Add(property, cells.ToArray().MergeSum());
			}
			return _propertyBonusCache[property];
		}

		public ICell<float> GetPropertyModifier(CharacterPropertyEnum property)
		{
			if (!_propertyModifierCache.ContainsKey(property))
			{
				var cells = new List<ICell<float>>();
				foreach (var skill in _skills)
				{
					var skillData = skill.value;
					var prop = skillData as IPropertyModifierProperty;
					if (prop == null)
						continue;

					var cell = prop.GetPropertyModifier(property);
					if (cell != null)
					{
						cells.Add(cell);
					}
				}
				_propertyModifierCache.Add(property, cells.ToArray().MergeSum());
			}
			return _propertyModifierCache[property];
		}
		
		public ICell<bool> GetCanSeeEventProperty(MinimapEvent eventType)
		{
			if (!_canSeeEventPropertyCache.ContainsKey(eventType)) {
				var cells = new List<ICell<bool>>();
				foreach (var skill in _skills)
				{
					var skillData = skill.value;
					var prop = skillData as ICanSeeEventProperty;
					if (prop == null)
						continue;

					var cell = prop.GetCanSeeEventProperty(eventType);
					if (cell != null)
					{
						cells.Add(cell);
					}
				}
				// True whenever any contributing skill's cell is true for this event type.
				_canSeeEventPropertyCache.Add(eventType, cells.MergeAnyTrue(val => val));
			}
			
			return _canSeeEventPropertyCache[eventType];
		}

		public override void Dispose()
		{
			if (Disposed) return;
			// Clears and releases every cache. Skills are disposed through ClearAndDisposeSafe
			// before the player reference is dropped.
			_propertyCarriers.ClearSafe(ref _propertyCarriers);
			_attributeBonusCache.ClearSafe(ref _attributeBonusCache);
			_attributeModifierCache.ClearSafe(ref _attributeModifierCache);
			_propertyBonusCache.ClearSafe(ref _propertyBonusCache);
			_propertyModifierCache.ClearSafe(ref _propertyModifierCache);
			_skills.ClearAndDisposeSafe(ref _skills);
			Player = null;
			base.Dispose();
		}
	}
}
