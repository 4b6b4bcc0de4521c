/*
 * Builds and caches reactive cells for a player's derived stats. The GetPropertyAny methods merge
 * property carriers from effects, items and skills into cells keyed by interface type, each true
 * when any matching carrier passes the getter. GetProperty combines a configured base value and
 * attribute with bonuses and modifiers from effects and skills, using
 * BasicPropertySetup.GetFinalValue. CanSeeEvent gives a visibility flag for each minimap event.
 * Sources from effects and skills are attached only once the level's ReadyStream reports true. The
 * named properties such as speed choose the right enum for the player's role and cache their cell
 * on first access. Dispose releases the caches.
 */
using System;
using System.Collections.Generic;
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Properties
{
    public class PlayerProperties : IDisposable
    {
        public PlayerObject Player;

        /// <summary>
        /// Keyed by the carrier interface type. Only one cell exists per type, whatever getter
        /// later callers pass.
        /// </summary>
        private Dictionary<Type, ICell<bool>> _getPropertyAnyDic = new Dictionary<Type, ICell<bool>>();
        private Dictionary<Type, ICell<bool>> _getPropertyAnyEffectDic = new Dictionary<Type, ICell<bool>>();
        private Dictionary<Type, ICell<bool>> _getPropertyAnySkillDic = new Dictionary<Type, ICell<bool>>();

        private Dictionary<CharacterPropertyEnum, ICell<float>> _propertyCells;
        private Dictionary<MinimapEvent, ICell<bool>> _canSeeEventcells;
        private ICell<float> _speed;
        private ICell<float> _exp;
        private ICell<float> _slots;
        private ICell<float> _itemChance;
        private ICell<float> _steps;
        private ICell<float> _explosionChance;
        private ICell<float> _hurtChance;
        private ICell<float> _fear;
        private ICell<float> _pain;
        public bool expectingInvisibility;
        private ICell<bool> _invisibility;
        private ICell<bool> _stealth;
        private ICell<bool> _canOpenDoors;

        public PlayerProperties(PlayerObject player)
        {
            Player = player;
        }

        /// <summary>
        /// The getter is used only on the first call for a given type. Later calls return that
        /// first cell, even if they pass a different getter. The default getter returns true for
        /// every carrier, so the result then depends only on which carriers are present.
        /// </summary>
        public ICell<bool> GetPropertyAny<TPropertyInterface>(Func<TPropertyInterface, bool> getter = null)
            where TPropertyInterface : class, IPropertyCarrier
        {
            if (!_getPropertyAnyDic.ContainsKey(typeof(TPropertyInterface)))
            {
                if (getter == null)
                {
                    getter = prop => true;
                }

                // Effects, items and skills are each reduced to one bool cell, and those three are
                // combined so that the result is true when any source is true.
                _getPropertyAnyDic.Add(
                    typeof(TPropertyInterface),
                    new List<ICell<bool>>
                        {
                            Player.PlayerEffects.GetPropertyCarriers<TPropertyInterface>().MergeAnyNotNullAndTrue(getter),
                            Player.PlayerItems.GetPropertyCarriers<TPropertyInterface>().MergeAnyNotNullAndTrue(getter),
                            Player.PlayerSkills.GetPropertyCarriers<TPropertyInterface>().MergeAnyNotNullAndTrue(getter),
                        }
                        .MergeAnyTrue(c => c)
                );
            }

            return _getPropertyAnyDic[typeof(TPropertyInterface)];
        }

        /// <summary>
        /// Effects only; it has its own cache, so its entries never clash with GetPropertyAny
        /// entries for the same type.
        /// </summary>
        public ICell<bool> GetPropertyAnyEffect<TPropertyInterface>(Func<TPropertyInterface, bool> getter = null)
            where TPropertyInterface : class, IPropertyCarrier
        {
            if (!_getPropertyAnyEffectDic.ContainsKey(typeof(TPropertyInterface)))
            {
                if (getter == null)
                {
                    getter = prop => true;
                }

                _getPropertyAnyEffectDic.Add(
                    typeof(TPropertyInterface),
                    Player.PlayerEffects.GetPropertyCarriers<TPropertyInterface>()
                        .MergeAnyNotNullAndTrue(getter)
                );
            }

            return _getPropertyAnyEffectDic[typeof(TPropertyInterface)];
        }

        /// <summary>
        /// Skills only, with the same first-getter-wins caching as the other two methods.
        /// </summary>
        public ICell<bool> GetPropertyAnySkill<TPropertyInterface>(Func<TPropertyInterface, bool> getter = null)
            where TPropertyInterface : class, IPropertyCarrier
        {
            if (!_getPropertyAnySkillDic.ContainsKey(typeof(TPropertyInterface)))
            {
                if (getter == null)
                {
                    getter = prop => true;
                }

                _getPropertyAnySkillDic.Add(
                    typeof(TPropertyInterface),
                    Player.PlayerSkills.GetPropertyCarriers<TPropertyInterface>()
                        .MergeAnyNotNullAndTrue(getter)
                );
            }

            return _getPropertyAnySkillDic[typeof(TPropertyInterface)];
        }

        public ICell<float> GetProperty(CharacterPropertyEnum property)
        {
            // The dictionary is created on first use with the comparer from Comparers.Get for the
            // enum key.
            if (_propertyCells == null)
                _propertyCells =
                    new Dictionary<CharacterPropertyEnum, ICell<float>>(Comparers.Get<CharacterPropertyEnum>());

            if (!_propertyCells.ContainsKey(property))
            {
                // The base value and the attribute value are read now, at the player's current
                // level, and are not refreshed later by this cell.
                var basicProperty = new BasicPropertySetup(Player, property);
                // These four inputs start at their defaults (zero), so until the level is ready
                // the result is the base value plus the attribute times its multiplier, clamped.
                var attributeBonus = new Cell<int>();
                var attributeModifier = new Cell<float>();
                var propertyBonus = new Cell<float>();
                var propertyModifier = new Cell<float>();
                // The modifiers add up, so 0.1 from attributes and 0.2 from properties make 0.3,
                // and the sum is later multiplied in as 1.3.
                var finalModifier = attributeModifier.Merge(propertyModifier, (attr, prop) => attr + prop);
                Player.level.ReadyStream.Bind(val =>
                {
                    // Effect and skill sources are attached only once ReadyStream reports true; a
                    // false value leaves the inputs unchanged.
                    if (val == false) return;
                    // For properties with no attribute, the attribute bonus and modifier stay at
                    // zero.
                    if (basicProperty.Attribute != CharacterAttributeEnum.NoAttribute)
                    {
                        attributeBonus.SetInputCell(new[]
                        {
                            Player.PlayerEffects.GetAttributeBonus(basicProperty.Attribute),
                            Player.PlayerSkills.GetAttributeBonus(basicProperty.Attribute)
                        }.MergeSumParams());
                        attributeModifier.SetInputCell(new[]
                        {
                            Player.PlayerEffects.GetAttributeModifier(basicProperty.Attribute),
                            Player.PlayerSkills.GetAttributeModifier(basicProperty.Attribute)
                        }.MergeSum());
                    }

                    propertyBonus.SetInputCell(new[]
                    {
                        Player.PlayerEffects.GetPropertyBonus(property),
                        Player.PlayerSkills.GetPropertyBonus(property)
                    }.MergeSum());
                    propertyModifier.SetInputCell(new[]
                    {
                        Player.PlayerEffects.GetPropertyModifier(property),
                        Player.PlayerSkills.GetPropertyModifier(property)
                    }.MergeSum());
                });
                // Recomputed whenever any of the three merged inputs changes.
                var result = attributeBonus.Merge(propertyBonus, finalModifier, (attr, bonus, mod) =>
                {
                    return basicProperty.GetFinalValue(attr, bonus, mod);
                });

                _propertyCells.Add(property, result);
            }

            return _propertyCells[property];
        }

        public ICell<bool> CanSeeEvent(MinimapEvent type)
        {
            if (_canSeeEventcells == null)
                _canSeeEventcells = new Dictionary<MinimapEvent, ICell<bool>>(Comparers.Get<MinimapEvent>());

            // The cell is created once per event type. The switch below sets a fixed true for
            // cases that do not depend on effects.
            if (!_canSeeEventcells.ContainsKey(type))
            {
                var cell = new Cell<bool>();
                switch (type)
                {
                    // The compass event is visible to every role.
                    case MinimapEvent.Compass:
                        cell.value = true;
                        break;
                    case MinimapEvent.Explode:
                    case MinimapEvent.ScreamFear:
                    case MinimapEvent.ScreamPain:
                    case MinimapEvent.Gate:
                        // The maniac sees these four events by default; other roles start at
                        // false.
                        if (Player.data.role == Role.Maniac) cell.value = true;
                        break;
                }

                Player.level.ReadyStream.Bind(val =>
                {
                    if (val == false) return;
                    // Only a cell that is still false when the level becomes ready is linked to
                    // effects and skills. A preset true stays constant. For example, a survivor's
                    // Explode cell starts false and then follows whether any effect or skill
                    // grants it.
                    if (cell.value == false)
                    {
                        cell.SetInputCell(new[]
                        {
                            Player.PlayerEffects.GetCanSeeEventProperty(type),
                            Player.PlayerSkills.GetCanSeeEventProperty(type)
                        }.MergeAnyTrue(v => v));
                    }
                });
                _canSeeEventcells.Add(type, cell);
            }

            return _canSeeEventcells[type];
        }

        /// <summary>
        /// The role is checked each time this is read, but the cached cells below fix the choice
        /// made at their first access.
        /// </summary>
        private CharacterPropertyEnum speedProperty => Player.data.role == Role.Maniac ? CharacterPropertyEnum.Maniac_speed : CharacterPropertyEnum.Survivor_speed;
        private CharacterPropertyEnum expProperty => Player.data.role == Role.Maniac ? CharacterPropertyEnum.Maniac_exp_bonus : CharacterPropertyEnum.Survivor_exp_bonus;
        private CharacterPropertyEnum slotsProperty => Player.data.role == Role.Maniac ? CharacterPropertyEnum.Maniac_slots : CharacterPropertyEnum.Survivor_slots;
        private CharacterPropertyEnum itemChanceProperty => Player.data.role == Role.Maniac ? CharacterPropertyEnum.Maniac_item_chance : CharacterPropertyEnum.Survivor_item_chance;

        /// <summary>
        /// Speed drops to 0 while any carrier of IDenyProperty&lt;IMoveAction&gt; has Deny set. For
        /// example, 5 becomes 0 while denied and goes back to 5 when Deny clears.
        /// </summary>
        public ICell<float> speed => _speed ?? (_speed = GetProperty(speedProperty).Merge(this.GetPropertyAny<IDenyProperty<IMoveAction>>(prop => prop.Deny.value), (speed, denyMove) => denyMove ? 0 : speed));
        public ICell<float> exp => _exp ?? (_exp = GetProperty(expProperty));
        public ICell<float> slots => _slots ?? (_slots = GetProperty(slotsProperty));
        public ICell<float> itemChance => _itemChance ?? (_itemChance = GetProperty(itemChanceProperty));
        public ICell<float> steps
        {
            get
            {
                if (_steps == null)
                {
                    var stepsCell = new Cell<float>();
                    // Whenever the player's state changes, the input is switched between the
                    // wounded and normal step-time properties. The binding is tied to
                    // Player.tails.
                    Player.state.Bind(state =>
                    {
                        var property = state == PlayerState.Wounded
                            ? CharacterPropertyEnum.Survivor_steps_wounded_time
                            : CharacterPropertyEnum.Survivor_steps_time;
                        stepsCell.SetInputCell(GetProperty(property));
                    }).AddTo(Player.tails);
                    _steps = stepsCell;
                }

                return _steps;
            }
        }

        public ICell<float> explosionChance => _explosionChance ?? (_explosionChance = GetProperty(CharacterPropertyEnum.Survivor_explosion_chance));
        public ICell<float> hurtChance => _hurtChance ?? (_hurtChance = GetProperty(CharacterPropertyEnum.Survivor_hurt_chance));
        public ICell<float> fear => _fear ?? (_fear = GetProperty(CharacterPropertyEnum.Survivor_fear_scream_chance));
        public ICell<float> pain => _pain ?? (_pain = GetProperty(CharacterPropertyEnum.Survivor_pain_scream_chance));
        /// <summary>
        /// Uses the default getter, so any invisibility carrier from effects, items or skills makes
        /// it true.
        /// </summary>
        public ICell<bool> invisibility => _invisibility ?? (_invisibility = GetPropertyAny<IInvisibilityProperty>());
        public ICell<bool> stealth => _stealth ?? (_stealth = GetPropertyAny<IStealthProperty>());
        /// <summary>
        /// Not cached here; it reads the effect's cell on every access.
        /// </summary>
        public ICell<float> fearMultiplier => Player.PlayerEffects.BrokenHeartEffect.fearMultiplier;
        /// <summary>
        /// Survivors always get a constant true, while other roles follow whether the mask effect
        /// is active.
        /// </summary>
        public ICell<bool> canOpenDoors => _canOpenDoors ?? (_canOpenDoors = Player.playerData.role == Role.Survivor ? StaticCell<bool>.Intern(true) : Player.PlayerEffects.AncientMaskEffect.active);

        public bool Disposed { get; private set; }

        /// <summary>
        /// The Disposed flag makes repeated calls return immediately.
        /// </summary>
        public void Dispose()
        {
            if (Disposed)
                return;

            Disposed = true;

            Player = null;
            _getPropertyAnyDic.ClearAndDisposeSafe(ref _getPropertyAnyDic);
            _getPropertyAnyEffectDic.ClearAndDisposeSafe(ref _getPropertyAnyEffectDic);
            _propertyCells.ClearAndDisposeSafe(ref _propertyCells);

            _pain.DisposeSafe(ref _pain);
            _fear.DisposeSafe(ref _fear);
            _invisibility.DisposeSafe(ref _invisibility);
            _stealth.DisposeSafe(ref _stealth);
            _canOpenDoors.DisposeSafe(ref _canOpenDoors);
        }
    }

    /// <summary>
    /// Holds the configured limits and multiplier for one property, with the player's base and
    /// attribute values captured when it is built.
    /// </summary>
    internal struct BasicPropertySetup
    {
        private readonly float _baseValue;
        private readonly int _attribute;
        private readonly float _attributeMultiplier;
        private readonly float _min;
        private readonly float _max;
        public CharacterAttributeEnum Attribute { get; private set; }

        public BasicPropertySetup(PlayerObject player, CharacterPropertyEnum property)
        {
            // Assigning default first gives every field a value before the Attribute auto-property
            // is set, which a struct constructor requires.
            this = default(BasicPropertySetup);
            // The configuration list is indexed by the property's integer value, so its order must
            // match the enum.
            var config = Config.Inst.CharacterProperties[(int) property];
            _min = config.min;
            _max = config.max;
            _baseValue = player.data.GetBasicProperty(property);
            _attribute = player.data.GetAttribute(player.playerData.level, config.attribute);
            _attributeMultiplier = config.attributeMultiplier;

            Attribute = config.attribute;
        }

        public float GetFinalValue(int attributeBonus = 0, float propertyBonus = 0, float modifier = 0)
        {
            // For example, base 2, attribute 3 plus a bonus of 1, multiplier 0.5, property bonus 1
            // and modifier 0.2 give (2 + 4 × 0.5 + 1) × 1.2 = 6.
            var result = (_baseValue + (_attribute + attributeBonus) * _attributeMultiplier + propertyBonus) * (1f + modifier);
            // Clamping applies only when min is below max. Equal or inverted bounds, such as both
            // being 0, leave the value unclamped, while a max of 5 would turn 6 into 5.
            if (_min < _max)
            {
                result = Math.Max(Math.Min(result, _max), _min);
            }
            return result;
        }
    }
}
