/*
 * Tracks which ability each player is currently using on each object it can target. For every
 * caster and every object in the caster's abilities' target lists, the constructor builds one
 * derived cell, read back by GetAbility. IsTargetOfAbility merges these per-pair cells across all
 * casters into a cached flag telling whether an object is being targeted by an ability of a given
 * type. The streams relay ability resends and hit results, and Dispose releases all cells, the
 * graph and the streams.
 */
using System;
using System.Collections.Generic;
using GameCore.Common.Game.Abilities;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Multiplayer;
using JetBrains.Annotations;
using UniRx;
using UnityEngine;

namespace GameCore.Common.Game
{
	public class LevelAbilities : IDisposable
	{
		/// <summary>
		/// Caster to target to a cell holding the ability currently applied to that target, or
		/// null.
		/// </summary>
		private Dictionary<GameInstance, Dictionary<GameInstance, ICell<BaseAbility>>> _abilities = new Dictionary<GameInstance, Dictionary<GameInstance, ICell<BaseAbility>>>();
		/// <summary>
		/// Cache for IsTargetOfAbility, keyed by target and then ability type.
		/// </summary>
		private Dictionary<GameInstance, Dictionary<Type, ICell<bool>>> _ofWhichAbilityTarget = new Dictionary<GameInstance, Dictionary<Type, ICell<bool>>>();
		/// <summary>
		/// Targets come from GetTargets as it returns them at construction, so an object outside
		/// those lists gets no cell. Objects that are not PlayerObject, or have no PlayerAbilities,
		/// are skipped as casters.
		/// </summary>
		public LevelAbilities(List<GameInstance> objects, CellsGraph parentGraph = null)
		{
			UpdateGraph = new CellsGraph(parentGraph);
			foreach (var gameInstance in objects)
			{
				var thisCaster = gameInstance as PlayerObject;
				if (thisCaster == null || thisCaster.PlayerAbilities == null) continue;
				_abilities.Add(thisCaster, new Dictionary<GameInstance, ICell<BaseAbility>>());
				foreach (var thisTarget in objects)
				{
					// Skips an object already paired with this caster, so each pair gets exactly
					// one cell.
					if (_abilities[thisCaster].ContainsKey(thisTarget)) continue;
					var added = false;
					foreach (var ability in thisCaster.PlayerAbilities)
					{
						foreach (var gameInstance2 in ability.GetTargets())
						{
							if (gameInstance2 != thisTarget) continue;
							_abilities[thisCaster].Add(thisTarget,
							   thisCaster.PlayerAbilities.CurrentAbilityTarget.Merge(thisCaster.PlayerAbilities.CurrentAbilityState,
									(currentAbilityTarget, currentAbilityState) =>
									{
										// Yields null once anything is disposed, when the caster
										// aims at a different target, or while it is still moving
										// into position or idle.
										if (Disposed || thisCaster.Disposed || thisTarget.Disposed ||
											currentAbilityTarget != thisTarget || currentAbilityState == PlayerAbilities.AbilityStates.MovingToUsePosition ||
											currentAbilityState == PlayerAbilities.AbilityStates.None) return null;
										return thisCaster.PlayerAbilities.CurrentAbility.value;
									}
								)
							);
							added = true;
							break;
						}
						// One matching ability is enough to create the pair's cell, so the search
						// stops at the first hit.
						if (added) break;
					}
				}
			}
		}

		public CellsGraph UpdateGraph { get; private set; }

		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException for a caster not registered in the
		/// constructor; an unknown target returns null.
		/// </summary>
		public ICell<BaseAbility> GetAbility(PlayerObject caster, GameInstance target)
		{
			var dict = _abilities[caster];
			if (dict.ContainsKey(target))
			{
				return _abilities[caster][target];
			}
			return null;
		}

		public ICell<bool> IsTargetOfAbility<TAbility>(GameInstance instance) where TAbility : BaseAbility
		{ 
			return IsTargetOfAbility(typeof(TAbility), instance);
		}
		/// <summary>
		/// Built once per instance and type, then served from the cache. True when any caster's
		/// cell for this instance holds an ability whose exact runtime type equals abilityType;
		/// subclasses do not match.
		/// </summary>
		public ICell<bool> IsTargetOfAbility(Type abilityType, GameInstance instance)
		{
			if (!_ofWhichAbilityTarget.ContainsKey(instance))
			{
				_ofWhichAbilityTarget.Add(instance, new Dictionary<Type, ICell<bool>>());
			}
			if (!_ofWhichAbilityTarget[instance].ContainsKey(abilityType))
			{
				var currentAbilityCells = new List<ICell<BaseAbility>>();
				foreach (var caster in _abilities.Keys)
				{
					if (_abilities[caster].ContainsKey(instance))
					{
						currentAbilityCells.Add(_abilities[caster][instance]);
					}
				}
				_ofWhichAbilityTarget[instance].Add(abilityType, currentAbilityCells.Merge(cells =>
				{
					foreach (var abilityCell in cells)
					{
						if (abilityCell.value != null && abilityCell.value.GetType() == abilityType) return true;
					}
					return false;
				}));
			}
			if (!_ofWhichAbilityTarget[instance].ContainsKey(abilityType)) return StaticCell<bool>.Intern(false);
			return _ofWhichAbilityTarget[instance][abilityType];
		}

		public Stream<BaseAbility, GameInstance, float> resendAbilityStream = new Stream<BaseAbility, GameInstance, float>();
		public Stream<BaseHit, GameInstance, HitResultTypes> hitResultCheckStream = new Stream<BaseHit, GameInstance, HitResultTypes>();

		public void Dispose()
		{
			// Guards against repeat calls; setting Disposed also makes every pair cell's merge
			// function return null.
			if (Disposed) return;
			Disposed = true;

			foreach (var sources in _abilities.Values)
			{
				foreach (var cell in sources.Values) cell.Dispose();
				sources.Clear();
			}
			_abilities.Clear();
			_abilities = null;

			foreach (var showTargetsSource in _ofWhichAbilityTarget.Values)
			{
				foreach (var cell in showTargetsSource.Values) cell.Dispose();
				showTargetsSource.Clear();
			}
			_ofWhichAbilityTarget.Clear();
			_ofWhichAbilityTarget = null;
			if (UpdateGraph != null)
			{
				UpdateGraph.Dispose();
				UpdateGraph = null;
			}
			if (resendAbilityStream != null)
			{
				resendAbilityStream.Dispose();
				resendAbilityStream = null;
			}
			if (hitResultCheckStream != null)
			{
				hitResultCheckStream.Dispose();
				hitResultCheckStream = null;
			}
		}

		public bool Disposed { get; private set; }
	}
}
