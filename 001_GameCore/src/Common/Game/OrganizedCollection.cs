/*
 * Sorts a level's game instances into typed views. The public instances list holds every
 * GameInstance. Properties such as players, chests or doors filter that list the first time they
 * are read and keep the result as a read-only list. Derived views like survivors or maniacChests
 * reuse the cached players and chests lists instead of scanning instances again. Only ClearLevel
 * and Dispose reset the caches, so fill instances before reading any view; ClearLevel empties both
 * the list and every cache.
 */
using GameCore;
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GameCore.Common.Game;
using GameCore.Common.Game.Items;
using GameCore.Data;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game
{
  public class OrganizedCollection : GameInstance
  {
    private ICell<Point> _pos;
    /// <summary>
    /// The position is fixed at (0, 0); the cell is fetched from StaticCell&lt;Point&gt;.Intern on
    /// first read and kept in _pos.
    /// </summary>
    public override ICell<Point> Position => this._pos ?? (this._pos = StaticCell<Point>.Intern(new Point(0, 0)));

    public override GameInstanceType GetInstanceType() => GameInstanceType.Level;

    private ReadOnlyCollection<PlayerObject> _players;
    /// <summary>
    /// Snapshot of the PlayerObject entries in instances at first read; players added to instances
    /// later are not seen until ClearLevel or Dispose resets _players.
    /// </summary>
    public ReadOnlyCollection<PlayerObject> players => this._players ?? (this._players = this.instances.OfType<PlayerObject>().ToList().AsReadOnly());

    private ReadOnlyCollection<PlayerObject> _survivors;
    /// <summary>
    /// Filters the cached players list by playerData.role, so it shares that snapshot; a player
    /// whose role is neither Survivor nor Maniac is in players but in neither survivors nor
    /// maniacs.
    /// </summary>
    public ReadOnlyCollection<PlayerObject> survivors => this._survivors ?? (this._survivors = this.players.Where(pl => pl.playerData.role == Role.Survivor)
                                                           .ToList()
                                                           .AsReadOnly());

    private ReadOnlyCollection<PlayerObject> _maniacs;
    public ReadOnlyCollection<PlayerObject> maniacs => this._maniacs ?? (this._maniacs = this.players.Where(pl => pl.playerData.role == Role.Maniac)
                                                         .ToList()
                                                         .AsReadOnly());

    private ReadOnlyCollection<GameInstance> _mapObject;
    /// <summary>
    /// Selects by the IsMapObject flag rather than by type, so any subclass that overrides
    /// IsMapObject to return true is included.
    /// </summary>
    public ReadOnlyCollection<GameInstance> mapObjects => this._mapObject ?? (this._mapObject = this.instances.Where(obj => obj.IsMapObject)
                                                            .ToList()
                                                            .AsReadOnly());

    private ReadOnlyCollection<Generator> _generators;
    public ReadOnlyCollection<Generator> generators => this._generators ?? (this._generators = this.instances.OfType<Generator>().ToList().AsReadOnly());

    private ReadOnlyCollection<Chest> _chests;
    public ReadOnlyCollection<Chest> chests => this._chests ?? (this._chests = this.instances.OfType<Chest>().ToList().AsReadOnly());

    private ReadOnlyCollection<Chest> _survivorChests;
    /// <summary>
    /// Built from the cached chests list and split by each chest's role, the same way players are
    /// split into survivors and maniacs.
    /// </summary>
    public ReadOnlyCollection<Chest> survivorChests => this._survivorChests ?? (this._survivorChests = this.chests.Where(chest => chest.role == Role.Survivor)
                                                         .ToList()
                                                         .AsReadOnly());

    private ReadOnlyCollection<Chest> _maniacChests;
    public ReadOnlyCollection<Chest> maniacChests => this._maniacChests ?? (this._maniacChests = this.chests.Where(chest => chest.role == Role.Maniac)
                                                       .ToList()
                                                       .AsReadOnly());

    private ReadOnlyCollection<Door> _doors;
    public ReadOnlyCollection<Door> doors => this._doors ?? (this._doors = this.instances.OfType<Door>().ToList().AsReadOnly());

    private ReadOnlyCollection<Cage> _cages;
    public ReadOnlyCollection<Cage> cages => this._cages ?? (this._cages = this.instances.OfType<Cage>().ToList().AsReadOnly());

    private ReadOnlyCollection<Gate> _gates;
    public ReadOnlyCollection<Gate> gates => this._gates ?? (this._gates = this.instances.OfType<Gate>().ToList().AsReadOnly());

    private ReadOnlyCollection<Exit> _exits;
    public ReadOnlyCollection<Exit> exits => this._exits ?? (this._exits = this.instances.OfType<Exit>().ToList().AsReadOnly());

    private ReadOnlyCollection<DropObject> _drops;
    public ReadOnlyCollection<DropObject> drops => this._drops ?? (this._drops = this.instances.OfType<DropObject>().ToList().AsReadOnly());
    /// <summary>
    /// Linear search over drops by instanceId that returns the first match, or null when none
    /// matches; calling it builds the drops cache if it is not built yet.
    /// </summary>
    public DropObject GetDrop(int id)
    {
      for (int index = 0, length = this.drops.Count; index < length; ++index)
      {
        if (this.drops[index].instanceId == id)
          return this.drops[index];
      }
      return null;
    }

    private ReadOnlyCollection<BaseItem> _items;
    public ReadOnlyCollection<BaseItem> items => this._items ?? (this._items = this.instances.OfType<BaseItem>().ToList().AsReadOnly());

    /// <summary>
    /// Source for every cached view; adding to or removing from it directly does not refresh views
    /// already built.
    /// </summary>
    public List<GameInstance> instances = new List<GameInstance>();

    /// <summary>
    /// Virtual so subclasses can reset more state; unlike Dispose, it drops the instances without
    /// disposing them.
    /// </summary>
    public virtual void ClearLevel()
    {
      this.instances.Clear();
      this._players = null;
      this._survivors = null;
      this._maniacs = null;
      this._mapObject = null;
      this._generators = null;
      this._chests = null;
      this._survivorChests = null;
      this._maniacChests = null;
      this._doors = null;
      this._cages = null;
      this._gates = null;
      this._exits = null;
      this._drops = null;
      this._items = null;
    }

    /// <summary>
    /// Returns at once if already disposed; otherwise it disposes each contained instance, then
    /// clears the list and caches, and calls base.Dispose last, which is where Disposed becomes
    /// true.
    /// </summary>
    public override void Dispose()
    {
      if (this.Disposed)
        return;
      foreach (GameInstance instance in this.instances)
      {
        // The collection can be in its own instances list; Disposed is not yet set at this point,
        // so disposing itself would re-enter this method and walk the list again.
        if (instance == this)
        {
        }
        else
          instance.Dispose();
      }
      this.instances.Clear();
      this._players = null;
      this._survivors = null;
      this._maniacs = null;
      this._mapObject = null;
      this._generators = null;
      this._chests = null;
      this._survivorChests = null;
      this._maniacChests = null;
      this._doors = null;
      this._cages = null;
      this._gates = null;
      this._exits = null;
      this._drops = null;
      this._items = null;
      base.Dispose();
    }
  }
}
