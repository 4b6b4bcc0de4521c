/*
 * Drives a computer-controlled player. Start loads the action set from game data and runs a
 * coroutine on the level scheduler until Stop or escape. On each pass the coroutine processes the
 * current action and drops it when it is finished, when the player is stunned or when the player
 * has idled too long. It also refreshes the shared AIMemory every 0.15 s and, about every 0.33 s
 * scaled by a level random factor, reselects an action. Actions are created once in Init and
 * reused; Dispose releases them and the memory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using static GameCore.Common.Game.Abilities.PlayerAbilities;
using GameCore.Common.Game.AI.Actions;
using GameCore.Common.Game.Effects;
using GameCore.Common.Game.Movement;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;
using GameSimulation.Utils;
using static GameCore.Data.GameDataStorage;

namespace GameCore.Common.Game.AI
{
	public class PlayerAI : IDisposable
	{
		public PlayerObject Player;

		static float actionCheckDelay = 0.33f;
		static float updateDelay = 0.15f;

		public bool IsRunning { get; protected set; }

		#region IDisposable implementation
		public bool Disposed { get; private set; }
		public void Dispose()
		{
			if (Disposed) return;
			Disposed = true;
			if (memory != null)
			{
				memory.Dispose();
				memory = null;
			}
			aiLevel = null;
			aiRole = null;
			if (currentAction != null)
			{
				currentAction.Dispose();
				currentAction = null;
			}
			foreach (var availableAction in availableActions)
				availableAction.Dispose();
			availableActions.Clear();
			availableActions = null;
			filteredActions.Clear();
			filteredActions = null;
			priorityActions.Clear();
			priorityActions = null;
			Player = null;
		}
		#endregion

		private bool _moved;
		private Point _lastPosition;

		private ICell<bool> __stucked;

		ICell<bool> _stucked
		{
			// Built lazily on first read, after Player is set: true only while the StuckedEffect
			// is active and the ability state is None or MovingToUsePosition.
			get { return __stucked ?? (__stucked = CellReactiveApi.Merge(Player.PlayerEffects.GetEffect<StuckedEffect>().active,
				Player.PlayerAbilities.CurrentAbilityState,
				(stucked, abilityState) =>
				{
					if (!stucked) return false;
					if (abilityState != AbilityStates.MovingToUsePosition && abilityState != AbilityStates.None) return false;
					return true;
				})); }
		}

		public bool Stuck
		{
			get
			{
				return _stucked.value;
			}
		}

		public AIMemory memory;
		private AIBaseAction currentAction;
		private List<AIBaseAction> availableActions = new List<AIBaseAction>(30);
		private List<AIBaseAction> filteredActions = new List<AIBaseAction>(30);

		private float actionCheckTime;
		private float updateTime;
		private AILevel aiLevel;
		private string aiRole;

		private float idleTime;
		private List<AIBaseAction> priorityActions = new List<AIBaseAction>(30);

		public PlayerAI(PlayerObject player)
		{
			Player = player;
		}

		public void Init()
		{
			memory = new AIMemory(Player, Player.level);
			memory.Analyze();
			aiLevel = GameDataStorage.GetAILevel(Player.playerData.role, Player.playerData.aiLevel);
			aiRole = Player.playerData.aiRole.ToString("G");

			// Actions whose class cannot be instantiated are skipped; each priority is looked up
			// by the aiRole enum name formatted with "G".
			aiLevel.actions.Values.ToList().ForEach(act =>
			{
				var action = GameDataStorage.GetAIAction(act.Action);
				var aiAction = AIActionFactory.CreateAction(action);
				if (aiAction == null)
				{
					return;
				}
				aiAction.Init(this);
				aiAction.priority = act.roles[aiRole];
				aiAction.priorityDispersion = act.Modificator;
				aiAction.breakability = act.Breakability;
				aiAction.Action = action.Action;
				aiAction.Target = action.Target;
				// An empty State means Normal; otherwise the text must name a PlayerState member,
				// because Enum.Parse throws on any other value.
				aiAction.State = string.IsNullOrEmpty(action.State) ? PlayerState.Normal : (PlayerState)Enum.Parse(typeof(PlayerState), action.State);
				availableActions.Add(aiAction);
			});

			_lastPosition = Player.position.value;
		}

		public void Start()
		{
			// IsRunning must be true before the coroutine starts, because the loop checks it first
			// and would exit at once.
			IsRunning = true;
			Init();
			Player.level.scheduler.StartCoroutine(StepCoro());
		}

		public void Stop()
		{
			IsRunning = false;
		}

		IEnumerator StepCoro()
		{
			while (IsRunning)
			{
				if (Player.isEscaped.value)
				{
					Stop();
					break;
				}

				// While stunned, the current action is dropped and the rest of the pass is
				// skipped, including movement tracking and timers.
				if (Player.stunned.value)
				{
					DestroyAction();
					yield return WaitForNextUpdateCoro.Wait();
					continue;
				}

				var delta = Player.level.timer.deltaTime;

				// A move under 0.005 units between passes counts as standing still. After more
				// than 0.5 s of this, with an action but no ability and no recovery, the action is
				// dropped, so a new one is chosen later in the same pass.
				_moved = (Player.Position.value - _lastPosition).Length() >= 0.005;
				_lastPosition = Player.Position.value;
				if (_moved)
				{
					idleTime = 0;
				}
				else 
				{
					if (currentAction != null && Player.PlayerAbilities.CurrentAbility.value == null && !Player.isRecovering)
					{
						idleTime += delta;
						if (idleTime > 0.5f)
						{
							DestroyAction();
							idleTime = 0;
							_moved = false;
						}
					}
				}

				if (currentAction != null)
				{
					currentAction.Process();
				}

				// The memory clock advances by the fixed updateDelay rather than the elapsed
				// delta, so it moves in 0.15 s steps.
				updateTime -= delta;
				if (updateTime <= 0)
				{
					updateTime = updateDelay;
					memory.Step(updateDelay);
					memory.Fill(Player.position.value);
				}

				if (currentAction != null && currentAction.finished)
				{
					DestroyAction();
				}

				// No reselection happens while an ability waits for server approval or a hit
				// result. Otherwise an action is reselected when the timer expires, or at once
				// when there is no current action.
				actionCheckTime -= delta;
				if (
					Player.PlayerAbilities.CurrentAbilityState.value !=
					AbilityStates.WaitingForServerApproval &&
					Player.PlayerAbilities.CurrentAbilityState.value != AbilityStates.WaitingForHitResult &&
					Player.PlayerAbilities.CurrentAbilityState.value != AbilityStates.ApplyingHitResult &&
					(actionCheckTime <= 0f || currentAction == null))
				{
					actionCheckTime = actionCheckDelay * Player.level.random.GetRandom(1f, 0.1f, 0.01f);
					CheckAction();
				}

				yield return WaitForNextUpdateCoro.Wait();
			}
		}

		/// <summary>
		/// Does nothing while the player is stunned, locked or dead, leaving the current action in
		/// place.
		/// </summary>
		private void CheckAction()
		{
			if (Player.CheckState(PlayerState.Stunned, PlayerState.Locked, PlayerState.Dead)) return;

			filteredActions.Clear();

			int actionsCount = availableActions.Count;
			for(int i = 0 ; i < actionsCount ; i++)
			{
				var action = availableActions[i];
				// Only actions that can break the current one are considered, wherever they stand
				// in the list.
				if (currentAction != null && action.breakability <= currentAction.breakability) continue;
				var priority = Player.level.random.GetRandom(action.priority, action.priorityDispersion);
				// Actions whose Check fails are left out.
				if (!action.Check()) continue;
				// Only actions that pass get a fresh resultPriority; the others keep the value
				// from an earlier check.
				action.resultPriority = priority;
				filteredActions.Add(action);
			}

			if (filteredActions.Count == 0) return;

			AIBaseAction newAction;
			priorityActions.Clear();
			// Collects every action tied at the highest rolled priority; e.g. rolls 5, 7 and 7
			// leave the two actions at 7 for the random pick.
			int maxPriority = Int32.MinValue;
			actionsCount = filteredActions.Count;
			for (int i = 0; i < actionsCount; i++)
			{
				var action = filteredActions[i];
				if (action.resultPriority > maxPriority)
				{
					priorityActions.Clear();
					maxPriority = action.resultPriority;
					priorityActions.Add(action);
				}
				else if (action.resultPriority == maxPriority)
				{
					priorityActions.Add(action);
				}
			}

			newAction = priorityActions.Random();
			// With no current action the pick is taken directly; otherwise it must differ from the
			// current action, and its rolled priority must exceed the current action's base
			// priority, not its rolled one.
			if (currentAction == null || (newAction != null && newAction != currentAction && newAction.resultPriority > currentAction.priority))
			{
				DestroyAction();
				currentAction = newAction;
				currentAction.Prepare();
			}
		}

		/// <summary>
		/// Stops movement and cancels the action before clearing it, then refreshes the player's
		/// StuckedAnchor.
		/// </summary>
		public void DestroyAction()
		{
			if (currentAction == null) return;
			Player.level.Logger.Log(()=>$"AIPlayer \"{Player.instanceId}\": DestroyAction \"{currentAction.GetType().Name}\"", LogSettings.AI);
			Player.PlayerMovement.StopMovement(StopReason.AIAgentDestroyedAction);
			currentAction.Cancel();
			currentAction = null;
			Player.StuckedAnchor.Refresh();
		}
	}
}
