/*
 * Holds one instance of each listed effect for a player, steps those effects on the shared game
 * timer and combines their contributions into cached reactive cells. The constructor walks the
 * base class's _states, configures each effect and points it at the player, initialises it and
 * wraps it in a cell in _effects. Tick, the lookups and the aggregate getters all walk that list.
 * The generic Start, Cancel, Bind and Get calls find an effect by its exact runtime type. Each
 * aggregate getter builds one cell per key on its first request and returns that same cell
 * afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameCore.Data;
using GameCore.Tools;
using GameSimulation.Utils;

namespace GameCore.Common.Game.Effects {
  public class PlayerEffects : GameInstanceStateComplex, IEnumerable<BaseEffect> {
    //
    // Player effects
    // Effect classes must be unique for player
    //
    // Требования:
    // - Должен переживать рестарт
    // - Должен синхронизировать состояние по сети с игроком
    // - Должен обеспечивать функционал оповещения о смене состояния
    // - Должен обеспечивать минимальное обновление состояния

    public static IEnumerable<Type> AllTypes { get { return _types; } }

    /// <summary>
    /// Filled once by the static constructor and never changed afterwards.
    /// </summary>
    static List<Type> _types = new List<Type>();

    /// <summary>
    /// Scans the assembly that defines BaseEffect for non-abstract classes. For each one it walks
    /// BaseType until it reaches BaseEffect, which keeps the type, or runs past object to null,
    /// which skips it.
    /// </summary>
    static PlayerEffects() {
      foreach (var type in typeof(BaseEffect).Assembly.GetTypes()) {
        if (!type.IsClass || type.IsAbstract || type.IsInterface)
          continue;
        var t = type;
        while (t != null && t != typeof(BaseEffect)) {
          t = t.BaseType;
        }
        if (t != null) {
          _types.Add(type);
        }
      }
    }

    /// <summary>
    /// The getter ignores the stored value and always reports Pre, even though the constructor
    /// hands Normal to the base. The setter still stores the value in the base.
    /// </summary>
    public override GameInstanceStatePhase Phase {
      protected set { base.Phase = value; }
      get { return GameInstanceStatePhase.Pre; }
    }

    /// <summary>
    /// Maps an interface type to its List&lt;ICell&lt;T&gt;&gt;. The values are typed as object
    /// because the element type differs per key.
    /// </summary>
    private Dictionary<Type, object> _propertyCarriers = new Dictionary<Type, object>();
    /// <summary>
    /// These are per-key caches that the matching getter below fills on the first request.
    /// </summary>
    private Dictionary<CharacterAttributeEnum, ICell<int>> _attributeBonusCache = new Dictionary<CharacterAttributeEnum, ICell<int>>();
    private Dictionary<CharacterAttributeEnum, ICell<float>> _attributeModifierCache = new Dictionary<CharacterAttributeEnum, ICell<float>>();
    private Dictionary<CharacterPropertyEnum, ICell<float>> _propertyBonusCache = new Dictionary<CharacterPropertyEnum, ICell<float>>();
    private Dictionary<MinimapEvent, ICell<bool>> _canSeeEventPropertyCache = new Dictionary<MinimapEvent, ICell<bool>>();
    private Dictionary<CharacterPropertyEnum, ICell<float>> _propertyModifierCache = new Dictionary<CharacterPropertyEnum, ICell<float>>();

    private PlayerObject player;

    public PlayerObject Player {
      get { return player; }
      private set { player = value; }
    }

    public bool IsServer { get { return Player.isServer; } }
    public bool IsLocal { get { return Player.isLocal; } }
    public bool IsRemote { get { return Player.isRemote; } }

    ConnectionCollector _connections = new ConnectionCollector();

    //
    // State fields
    //
    public AdrenalineEffect AdrenalineEffect = new AdrenalineEffect();
    public WoundedEffect WoundedEffect = new WoundedEffect();
    public StunnedEffect StunnedEffect = new StunnedEffect();
    public LockedEffect LockedEffect = new LockedEffect();
    public DeadEffect DeadEffect = new DeadEffect();
    public EscapedEffect EscapedEffect = new EscapedEffect();
    public AssistanceEffect AssistanceEffect = new AssistanceEffect();
    public BloodThirstEffect BloodThirstEffect = new BloodThirstEffect();
    public FacesOfDeathEffect FacesOfDeathEffect = new FacesOfDeathEffect();
    public BloodRageEffect BloodRageEffect = new BloodRageEffect( 0.5f );
    public CamperEffect CamperEffect = new CamperEffect( 1f, 10f, 0.1f );
    public StuckedEffect StuckedEffect = new StuckedEffect( 0.5f, 2f );
    public LonelinessEffect LonelinessEffect = new LonelinessEffect( 1f );
    public ShowManiacEffect ShowManiacEffect = new ShowManiacEffect();
    public ShowSurvivorEffect ShowSurvivorEffect = new ShowSurvivorEffect();
    public InvisibilityEffect InvisibilityEffect = new InvisibilityEffect();
    public EnergyDrinkEffect EnergyDrinkEffect = new EnergyDrinkEffect();
    public MadnessEffect MadnessEffect = new MadnessEffect();
    public FuryEffect FuryEffect = new FuryEffect();
    public GrenadeStunEffect GrenadeStunEffect = new GrenadeStunEffect();
    public HolyWaterEffect HolyWaterEffect = new HolyWaterEffect();
    public FlashlightEffect FlashlightEffect = new FlashlightEffect();
    public SlowEffect SlowEffect = new SlowEffect();
    public HealItemSmallEffect HealItemSmallEffect = new HealItemSmallEffect();
    public HealItemEffect HealItemEffect = new HealItemEffect();
    public RepairItemEffect RepairItemEffect = new RepairItemEffect();
    public UnlockItemEffect UnlockItemEffect = new UnlockItemEffect();
    public BrokenHeartEffect BrokenHeartEffect = new BrokenHeartEffect();
    public AncientMaskEffect AncientMaskEffect = new AncientMaskEffect();
    public DrakulaCloakEffect DrakulaCloakEffect = new DrakulaCloakEffect();
    public FearEffect FearEffect = new FearEffect();
    public AuraOfWisdomEffect AuraOfWisdomEffect = new AuraOfWisdomEffect();
    public ManiacSlowdownEffect ManiacSlowdownEffect = new ManiacSlowdownEffect();

    /// <summary>
    /// Holds each effect wrapped in an interned static cell, in the order _states yields them.
    /// </summary>
    List<ICell<BaseEffect>> _effects;

    /// <summary>
    /// Player is assigned first because each effect takes it as carrier before Init runs. Every
    /// effect is forced to high-frequency updates for all targets, whatever its own defaults are.
    /// </summary>
    public PlayerEffects(PlayerObject player) : base(GameInstanceStatePhase.Normal) {
      Player = player;
      _effects = new List<ICell<BaseEffect>>();
      foreach (BaseEffect effect in _states) {
        effect.UpdateFrequency = StateUpdateFrequency.HighFrequency;
        effect.TargetType = StateTargetTypes.All;
        effect.carrier = Player;
        effect.Init();
        _effects.Add(StaticCell<BaseEffect>.Intern(effect));
      }
      // The tick subscription is made under GameTimer.sync and added to Player.tails, which owns
      // its lifetime. Dispose here does not remove it.
      lock (GameTimer.sync) {
        GameTimer.tickStream.Listen(Tick).AddTo(Player.tails);
      }
    }

    protected override void PreInit() {
      base.PreInit();
    }

    /// <summary>
    /// Does nothing after Dispose, before a player or level exists, while the level is disposing,
    /// or until the level reports ready. Otherwise every effect steps by the same delta.
    /// </summary>
    void Tick(float delta) {
      if (Disposed) return;
      if (Player == null || Player.level == null) return;
      if (Player.level.Disposing) return;
      if (!Player.level.ReadyStream.value) return;
      for (int i = 0, n = _effects.Count; i < n; i++) {
        _effects[i].value.Step(delta);
      }
    }

    /// <summary>
    /// TEffect must be exactly one of the held types. Otherwise GetEffect returns null and Start
    /// throws. The log message is built lazily through a lambda.
    /// </summary>
    public void StartEffect<TEffect>(float duration = 0) where TEffect : BaseEffect {
      var effect = GetEffect<TEffect>();
      effect.Start( duration );
      Player.level.Logger.Log(() => typeof(TEffect).Name + " started on " + Player.instanceId + ", duration: " + duration, LogSettings.Effects);
    }

    /// <summary>
    /// initAction runs before Start, so the configuration is already in place when the effect
    /// starts.
    /// </summary>
    public void StartEffect<TEffect>( Action<TEffect> initAction,  float duration = 0 ) where TEffect : BaseEffect {
      var effect = GetEffect<TEffect>();
      initAction.Invoke( effect );
      effect.Start( duration );
      Player.level.Logger.Log(() => typeof(TEffect).Name + " started on " + Player.instanceId + ", duration: " + duration, LogSettings.Effects);
    }

    /// <summary>
    /// The subscription returned by Listen is not stored, so each call adds one more onPass
    /// listener.
    /// </summary>
    public void StartEffect<TEffect>( Action<TEffect> initAction, float duration, Action onPass)
      where TEffect : BaseEffect
    {
      var effect = GetEffect<TEffect>();
      initAction.Invoke( effect );
      effect.Start( duration );
      effect.passedStream.Listen( onPass );
      Player.level.Logger.Log(() => typeof(TEffect).Name + " started on " + Player.instanceId + ", duration: " + duration, LogSettings.Effects);
    }

    /// <summary>
    /// The same exact-type lookup applies, so an unknown TEffect throws at Cancel.
    /// </summary>
    public void CancelEffect<TEffect>() where TEffect : BaseEffect {
      var effect = GetEffect<TEffect>();
      effect.Cancel();
      Player.level.Logger.Log(() => typeof(TEffect).Name + " canceled on " + Player.instanceId, LogSettings.Effects);
    }

    /// <summary>
    /// Each time the condition becomes true, the effect starts again with initAction and the same
    /// duration. Each time it becomes false, the effect is cancelled.
    /// </summary>
    public IDisposable BindEffect<TEffect>(ICell<bool> condition, Action<TEffect> initAction, float duration = 0) where TEffect : BaseEffect {
      return condition.Bind( val => {
        if (val) {
          StartEffect( initAction, duration );
        }
        else {
          CancelEffect<TEffect>();
        }
      } );
    }

    /// <summary>
    /// Same as the overload above but without an init step.
    /// </summary>
    public IDisposable BindEffect<TEffect>(ICell<bool> condition, float duration = 0) where TEffect : BaseEffect {
      return condition.Bind( val => {
        if (val) {
          StartEffect<TEffect>( duration );
        }
        else {
          CancelEffect<TEffect>();
        }
      } );
    }

    /// <summary>
    /// Returns false when TEffect is not held, because the lookup yields null, or when the effect's
    /// active cell is false.
    /// </summary>
    public bool HasEffect<TEffect>() where TEffect : BaseEffect {
      var effect = GetEffect<TEffect>();
      return effect != null && effect.active.value;
    }

    /// <summary>
    /// Compares exact runtime types, so asking for a base class of an effect returns null. The
    /// first match found is returned.
    /// </summary>
    public TEffect GetEffect<TEffect>() where TEffect : BaseEffect {
      Type t = typeof(TEffect);
      for (int i = 0, n = _effects.Count; i < n; i++) {
        var effect = _effects[i].value.GetType() != t ? null : (TEffect)_effects[i].value;
        if (effect != null)
          return effect;
      }
      return null;
    }

    /// <summary>
    /// Built once per interface type. Each implementing effect becomes a cell that holds the effect
    /// while active and null otherwise, then is mapped through MapWithDeepCells with the
    /// interface's cell properties taken from Player.level. Player.level must therefore exist on
    /// the first call, and effects are checked only then.
    /// </summary>
    public IEnumerable<ICell<TPropertyInterface>> GetPropertyCarriers<TPropertyInterface>() where TPropertyInterface : class, IPropertyCarrier {
      if (!_propertyCarriers.ContainsKey(typeof(TPropertyInterface))) {
        var carriers = new List<ICell<TPropertyInterface>>();
        foreach (var effect in _effects) {
          if (effect.value is TPropertyInterface) {
            carriers.Add( effect.Merge( effect.value.active, ( ef, active ) => active ? ef : null )
              .MapWithDeepCells( ef => ef != null ? ef as TPropertyInterface : null, PropertyUtils.GetInterfacesCellProperties<TPropertyInterface>( Player.level ) ) );
          }
        }
        _propertyCarriers.Add( typeof( TPropertyInterface ), carriers );
      }
      return _propertyCarriers[typeof(TPropertyInterface)] as IEnumerable<ICell<TPropertyInterface>>;
    }

    /// <summary>
    /// Sums, per attribute, the non-null bonus cells of every effect implementing
    /// IAttributeBonusProperty, with each cell reading 0 while its effect is inactive. For example,
    /// active contributors of 2 and 3 give 5, and when the first one ends the sum drops to 3.
    /// </summary>
    public ICell<int> GetAttributeBonus(CharacterAttributeEnum attribute) {
      if (!_attributeBonusCache.ContainsKey(attribute)) {
        List<ICell<int>> modifiers = new List<ICell<int>>();
        foreach(var effectCell in _effects)
        {
          var effect = effectCell.value;
          var property = effect as IAttributeBonusProperty;
          if (property == null)
            continue;
          var modifier = property.GetAttributeBonus(attribute);
          if(modifier != null)
          {
            // An effect's own cell may already be gated by active, as in AuraOfWisdomEffect.
            // Gating again leaves active values unchanged and keeps inactive ones at 0.
            modifiers.Add(effect.active.Merge(modifier, (active, value) => active ? value : 0));
          }
        }
        // The sum is cached under this attribute, so effects are queried only on the first
        // request.
        _attributeBonusCache.Add(attribute, CellReactiveApi.MergeSum(modifiers.ToArray()));
      }
      return _attributeBonusCache[attribute];
    }

    /// <summary>
    /// Uses the same build-once sum pattern as GetAttributeBonus, over IAttributeModifierProperty
    /// and float values.
    /// </summary>
    public ICell<float> GetAttributeModifier(CharacterAttributeEnum attribute) {
      if (!_attributeModifierCache.ContainsKey(attribute)) {
        List<ICell<float>> modifiers = new List<ICell<float>>();
        foreach(var effectCell in _effects)
        {
          var effect = effectCell.value;
          var property = effect as IAttributeModifierProperty;
          if (property == null)
            continue;
          var modifier = property.GetAttributeModifier(attribute);
          if(modifier != null)
          {
            modifiers.Add(effect.active.Merge(modifier, (active, value) => active ? value : 0.0f));
          }
        }
        _attributeModifierCache.Add(attribute, CellReactiveApi.MergeSum(modifiers.ToArray()));
      }
      return _attributeModifierCache[attribute];
    }

    /// <summary>
    /// Uses the same pattern again, keyed by character property and drawing on
    /// IPropertyBonusProperty.
    /// </summary>
    public ICell<float> GetPropertyBonus(CharacterPropertyEnum property) {
      if (!_propertyBonusCache.ContainsKey(property)) {
        List<ICell<float>> modifiers = new List<ICell<float>>();
        foreach(var effectCell in _effects)
        {
          var effect = effectCell.value;
          var propertyCarriers = effect as IPropertyBonusProperty;
          if (propertyCarriers == null)
            continue;
          var modifier = propertyCarriers.GetPropertyBonus(property);
          if(modifier != null)
          {
            modifiers.Add(effect.active.Merge(modifier, (active, value) => active ? value : 0.0f));
          }
        }
        _propertyBonusCache.Add(property, CellReactiveApi.MergeSum(modifiers.ToArray()));
      }
      return _propertyBonusCache[property];
    }

    /// <summary>
    /// ManiacSlowdownEffect contributes to Maniac_speed here. For example, its 0.3 together with
    /// another active 0.2 sums to 0.5.
    /// </summary>
    public ICell<float> GetPropertyModifier(CharacterPropertyEnum  property) {
      if (!_propertyModifierCache.ContainsKey(property)) {
        List<ICell<float>> modifiers = new List<ICell<float>>();
        foreach(var effectCell in _effects)
        {
          var effect = effectCell.value;
          var propertyCarriers = effect as IPropertyModifierProperty;
          if (propertyCarriers == null)
            continue;
          var modifier = propertyCarriers.GetPropertyModifier(property);
          if(modifier != null)
          {
            modifiers.Add(effect.active.Merge(modifier, (active, value) => active ? value : 0.0f));
          }
        }
        _propertyModifierCache.Add(property, CellReactiveApi.MergeSum(modifiers.ToArray()));
      }
      return _propertyModifierCache[property];
    }

    /// <summary>
    /// Merged with MergeAnyTrue, so the result is true while any contributing cell is true. Unlike
    /// the sums above, these cells are added with no active gate.
    /// </summary>
    public ICell<bool> GetCanSeeEventProperty(MinimapEvent eventType) {
      if (!_canSeeEventPropertyCache.ContainsKey(eventType)) {
        List<ICell<bool>> bonuses = new List<ICell<bool>>();
        foreach(var effectCell in _effects)
        {
          var effect = effectCell.value;
          var canSeeEventPropertyCarrier = effect as ICanSeeEventProperty;
          if (canSeeEventPropertyCarrier == null)
            continue;
          var canSeeEvent = canSeeEventPropertyCarrier.GetCanSeeEventProperty(eventType);
          if(canSeeEvent != null)
            bonuses.Add(canSeeEvent);
        }
        _canSeeEventPropertyCache.Add(eventType, bonuses.MergeAnyTrue(val => val));
      }
      return _canSeeEventPropertyCache[eventType];
    }

    /// <summary>
    /// Yields the current effect values in list order. After Dispose, _effects is null and
    /// enumerating throws.
    /// </summary>
    public IEnumerator<BaseEffect> GetEnumerator() {
      for (int i = 0, n = _effects.Count; i < n; i++) {
        yield return _effects [i].value;
      }
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }

    /// <summary>
    /// A second call returns at once. The first call clears the caches, drops the effect list, the
    /// effect fields and the player, disposes _connections, and then calls base.Dispose. Later
    /// ticks stop at the Disposed check in Tick.
    /// </summary>
    public override void Dispose() {
      if (Disposed) return;

      _propertyCarriers.ClearSafe( ref _propertyCarriers );
      _attributeBonusCache.ClearSafe( ref _attributeBonusCache );
      _attributeModifierCache.ClearSafe( ref _attributeModifierCache );
      _propertyBonusCache.ClearSafe( ref _propertyBonusCache );
      _propertyModifierCache.ClearSafe( ref _propertyModifierCache );
      _effects = null;
      if (_connections != null) {
        _connections.Dispose();
        _connections = null;
      }
      AdrenalineEffect = null;
      WoundedEffect = null;
      StunnedEffect = null;
      LockedEffect = null;
      DeadEffect = null;
      EscapedEffect = null;
      AssistanceEffect = null;
      BloodThirstEffect = null;
      FacesOfDeathEffect = null;
      LonelinessEffect = null;
      BloodRageEffect = null;
      CamperEffect = null;
      ShowManiacEffect = null;
      ShowSurvivorEffect = null;
      InvisibilityEffect = null;
      EnergyDrinkEffect = null;
      FuryEffect = null;
      MadnessEffect = null;
      GrenadeStunEffect = null;
      HolyWaterEffect = null;
      FlashlightEffect = null;
      SlowEffect = null;
      HealItemEffect = null;
      RepairItemEffect = null;
      UnlockItemEffect = null;
      AncientMaskEffect = null;
      BrokenHeartEffect = null;
      DrakulaCloakEffect = null;
      AuraOfWisdomEffect = null;
      ManiacSlowdownEffect = null;
      Player = null;

      base.Dispose();
    }
  }
}
