/*
 * Base class for every object in a level. The constructor runs the PreInit hook and then gathers
 * the instance's state fields into _states. Every network and history method loops over _states in
 * that gathered order. Create and Create(info) build and read the spawn message, while
 * CollectUpdate, Serialize and Deserialize carry changes. FallBackToTimeStamp and ReturnToPresent
 * rewind the states and bring them back. Init ties Update to the game tick through tails, and
 * Destroy or Dispose ends that link; Dispose also releases actors and states, after which _states
 * is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCore.Common.Game;
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Data.MapObjects
{
  [Serializable]
  public abstract class GameInstance : IDisposable
  {
    protected static readonly object sync = new object();
    [NonSerialized]
    private List<IGameInstanceState> _states = new List<IGameInstanceState>();
    [NonSerialized]
    public Level level;
    [NonSerialized]
    public ConnectionCollector tails = new ConnectionCollector();
    public string uniqueId;
    private AbilityActorsCollection _actorsCollection = new AbilityActorsCollection();
    public SpawnData spawnPoint;
    public List<Point> anchors = new List<Point>();
    [NonSerialized]
    public short instanceId;
    [NonSerialized]
    public bool isLocal;
    
    public abstract ICell<Point> Position { get; }

    /// <summary>
    /// Derived field initializers have already run when this base constructor starts, but derived
    /// constructor bodies have not, so PreInit overrides can use only initialized fields.
    /// </summary>
    public GameInstance()
    {
      this.PreInit();
      this._states =
        ReflectionUtil
          .GatherStateFieldsSortedByPhaseAndName(this);
    }

    /// <summary>
    /// Subscribes Update to the tick stream at Lowest priority while holding GameTimer.sync; the
    /// subscription goes into tails, so Destroy or Dispose ends it.
    /// </summary>
    public void Init()
    {
      lock (GameTimer.sync)
      {
        GameTimer.tickStream.Listen(new Action<float>(this.Update), Priority
                                       .Lowest).AddTo<IDisposable>(tails);
      }
    }

    protected virtual void PreInit() {}

    public virtual void Prepare() { }

    /// <summary>
    /// Get-or-create: a property with no actors yet gets a new empty AbilityActors, which is stored
    /// and returned.
    /// </summary>
    public AbilityActors GetAbilityActors(CharacterPropertyEnum property)
    {
      return this._actorsCollection.GetAbilityActors(property) ??
             this._actorsCollection.AddAbilityActors(new AbilityActors(property));
    }

    public void AddActor(PlayerObject player, CharacterPropertyEnum property)
    {
      AbilityActors abilityActors = this._actorsCollection.GetAbilityActors(property) ??
                                    this._actorsCollection
                                      .AddAbilityActors(new AbilityActors(property));
      abilityActors.AddActor(player);
      this.OnActorAdded(player, property);
    }

    /// <summary>
    /// When no actors exist for the property, nothing is removed and OnActorRemoved is not called.
    /// </summary>
    public void RemoveActor(PlayerObject player, CharacterPropertyEnum property)
    {
      AbilityActors abilityActors = this._actorsCollection.GetAbilityActors(property);
      if (abilityActors == null)
        return;
      abilityActors.RemoveActor(player);
      this.OnActorRemoved(player, property);
    }

    protected virtual void OnActorAdded(PlayerObject player, CharacterPropertyEnum property) {}

    protected virtual void OnActorRemoved(PlayerObject player, CharacterPropertyEnum property)
    {
    }

    private Action<string> _log;
    /// <summary>
    /// The delegate is created once and reused, so CollectUpdate does not allocate a new Action for
    /// every state on every call.
    /// </summary>
    private Action<string> log => this._log != null ? this._log : (this._log = new Action<string>(this.Log));

    /// <summary>
    /// With no level this is false; isRemote is then true unless isLocal is set, and IsOfflineLocal
    /// needs both isServer and isLocal.
    /// </summary>
    public virtual bool isServer => this.level != null && this.level.isServer;

    public bool isRemote => !this.isLocal && !this.isServer;

    public bool IsOfflineLocal => this.isServer && this.isLocal;

    public void CollectUpdate(
      ref UpdateStateMessage msg,
      PlayerObject target,
      StateUpdateFrequency frequencyMask,
      StateDeliveryDistances range,
      bool local,
      bool force,
      long updateIndex)
    {
      // Starts null; each state may create it or add to it through ref, so it stays null when no
      // state has anything to send.
      GameInstanceUpdateInfo forMessage = null;
      int actorNr = target.playerData.actorNr;
      for (int index = 0, length = this._states.Count; index < length; ++index)
      {
        IGameInstanceState state = this._states[index];
        state.CollectUpdate(ref forMessage, local, force, frequencyMask, range, updateIndex, actorNr, this.log);
      }
      // With no data, msg is left as passed in, possibly null, so a message is allocated only once
      // some instance has an update.
      if (forMessage == null)
        return;
      forMessage.InstanceId = instanceId;
      if (msg == null)
        msg = new UpdateStateMessage();
      msg.UpdatedObjects.Add(forMessage);
    }

    /// <summary>
    /// string.Concat on a single object returns an empty string for null; the string overload needs
    /// level and its GameHost to be set.
    /// </summary>
    public void Log(object data) => this.Log(string.Concat(data));

    public void Log(string data) => this.level.GameHost.Log(data);

    public virtual bool IsPlayer => false;

    public virtual bool IsMapObject => false;

    public virtual GameInstanceType GetInstanceType() => GameInstanceType.Default;

    public virtual int GetInstanceSubType() => 0;

    public virtual int GetInstanceCount() => 0;

    public virtual GameInstanceState<Point> PositionState => null;

    public virtual Point GetPosition() => this.spawnPoint.position;

    public virtual Point GetAnchor(PlayerObject player)
    {
      // With no anchors the result is Point.Empty; otherwise it is the anchor with the smallest
      // Distance to the player's position, and OrderBy is stable, so ties go to the earliest
      // anchor in the list.
      return this.anchors.Count <= 0 ? Point.Empty : this.anchors.OrderBy<Point, float>(val => val.Distance(player.GetPosition())).FirstOrDefault<Point>();
    }

    public virtual float GetState() => 0.0f;

    public float Distance(GameInstance target) => this.Distance(target.GetPosition());

    public float Distance(Point target) => this.GetPosition().Distance(target);

    public float Direction(GameInstance target) => this.Direction(target.GetPosition());

    public float Direction(Point target) => (float) this.GetPosition().Direction(target);

    public bool InThePast { get; protected set; }

    public GameInstanceCreateInfo Create()
    {
      GameInstanceCreateInfo forMessage = new GameInstanceCreateInfo();
      forMessage.InstanceId = instanceId;
      
      // A null uniqueId is sent as an empty string, and Create(info) maps a null back to empty as
      // well.
      forMessage.UniqueId = this.uniqueId ?? "";
      forMessage.InstanceType = this.GetInstanceType();
      forMessage.InstanceSubType = this.GetInstanceSubType();
      forMessage.InstanceCount = this.GetInstanceCount();
      
      for (int index = 0, count = this._states.Count; index < count; ++index)
        this._states[index].AddDataToInfo(forMessage);
      return forMessage;
    }

    public void Create(GameInstanceCreateInfo info)
    {
      this.instanceId = (short) info.InstanceId;
      this.uniqueId = info.UniqueId ?? "";
      
      for (int index = 0, count = this._states.Count; index < count; ++index)
        this._states[index].GetDataFromInfo(info);
    }

    public GameInstanceUpdateInfo Serialize()
    {
      // The hook runs before any state is written, so an override can bring state values up to
      // date for this message.
      this.BeforeSerialize();
      
      GameInstanceUpdateInfo forMessage = new GameInstanceUpdateInfo();
      forMessage.InstanceId = instanceId;
      
      for (int index = 0, count = this._states.Count; index < count; ++index)
      {
        this._states[index].AddDataToInfo(forMessage, force: false);
      }
      return forMessage;
    }

    public virtual void BeforeSerialize() {}

    public void Deserialize(GameInstanceUpdateInfo info, float time)
    {
      this.instanceId = (short) info.InstanceId;
      // instanceId is taken even when the mask is 0; a zero mask means no state data, so no state
      // reads the info.
      if (info.Mask == 0)
        return;
      
      for (int index = 0, count = this._states.Count; index < count; ++index)
      {
        this._states[index].GetDataFromInfo(info, time);
      }
    }

    public virtual void Update(float delta)
    {
      if (this.Disposed)
        return;
    }

    /// <summary>
    /// Setting tails to null makes a second Destroy, or a later Dispose, skip the already disposed
    /// subscription.
    /// </summary>
    public virtual void Destroy()
    {
      if (this.tails == null)
        return;
      this.tails.Dispose();
      this.tails = null;
    }

    public void ForceUpdateCurrentState()
    {
      for (int index = 0, count = this._states.Count; index < count; ++index)
        this._states[index].forceUpdate.Send();
    }

    public void TrimClientHistory(uint timestamp)
    {
      if (Config.IsOfflineSimulation)
        return;
    }

    private void SetNeedUpdateStates(bool update)
    {
    }

    /// <summary>
    /// InThePast is set before the states rewind, and ReturnToPresent restores the states before
    /// clearing it, so the flag is true during both moves.
    /// </summary>
    public void FallBackToTimeStamp(uint timeStamp)
    {
      this.InThePast = true;
      this.SetNeedUpdateStates(false);
      
      for (int index = 0, count = this._states.Count; index < count; ++index)
        this._states[index].FallBackToTimestamp(timeStamp);
    }

    public void ReturnToPresent()
    {
      for (int index = 0, count = this._states.Count; index < count; ++index)
        this._states[index].ReturnToPresent();
      this.SetNeedUpdateStates(true);
      this.InThePast = false;
    }

    /// <summary>
    /// In offline simulation no state history is trimmed.
    /// </summary>
    public virtual void TrimServerHistory(uint timeStamp)
    {
      if (Config.IsOfflineSimulation)
        return;
      
      for (int index = 0, count = this._states.Count; index < count; ++index)
        this._states[index].TrimServerHistory(timeStamp);
    }

    public override string ToString()
    {
      // For example, a Door with instanceId 5 prints as "Door-5".
      return this.GetType().Name + "-" + this.instanceId;
    }

    public bool Disposed { get; private set; }

    public virtual void Dispose()
    {
      if (this.Disposed)
        return;
      
      // Set first, so a call that re-enters Dispose during teardown returns at once.
      this.Disposed = true;

      if (this.tails != null)
      {
        this.tails.Dispose();
        this.tails = null;
      }

      this._actorsCollection.DisposeSafe(ref this._actorsCollection);

      foreach (IGameInstanceState disposable in this._states)
        disposable.Dispose();

      this._states.Clear();
      // After this, methods that loop over _states, such as CollectUpdate, Create or Serialize,
      // must not be called on this instance.
      this._states = null;

      this.level = null;
      this.spawnPoint = null;
      this.uniqueId = null;
      StaticCell<GameInstance>.Remove(this);
    }


  }
}
