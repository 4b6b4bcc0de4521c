/*
 * Base class for one AI behaviour step driven by a PlayerAI controller. Init binds the controller,
 * Check says whether the action may start, Prepare runs PrepareInner and then marks the action
 * active, and Process is called while finished stays false. Cancel deactivates the action,
 * disposes its connections and calls Clear. Subclasses override these hooks and reach the game
 * through the protected helpers, all of which go through controller.Player.
 */
using System;
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.AI.Actions.Common;
using GameCore.Common.Game.Movement;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game.AI.Actions
{
	public class AIBaseAction : IDisposable
	{
		public int priority;
		public int priorityDispersion;
		public int breakability;

		public string Action;
		public string Target;
		public PlayerState State;

		public int resultPriority;
		public PlayerAI controller;

		//////////////////////////////////////////////////////////////////////////
		protected ConnectionCollector tails = new ConnectionCollector();

		/// <summary>
		/// Set only after PrepareInner returns and cleared by Cancel, so code run from Check or
		/// PrepareInner still sees false.
		/// </summary>
		protected bool isActive;

		public bool Disposed { get; private set; }

		private bool _stucked { get { return controller.Stuck; } }

		public virtual bool finished
		{
			// The base ends only when the controller reports the player as stuck; subclasses add
			// their own conditions on top of base.finished.
			get { return _stucked; }
		}

		public PlayerObject player
		{
			get { return controller.Player; }
		}

		protected bool isMoving
		{
			// AI_Move reads false here as having arrived.
			get { return player.PlayerMovement.followingPath || player.PlayerMovement.EndingPath; }
		}

		public AIBaseAction()
		{
		}

		public virtual void Init(PlayerAI player)
		{
			controller = player;
		}

		public virtual bool Check()
		{
			return true;
		}

		public void Prepare()
		{
			PrepareInner();
			isActive = true;
		}

		public virtual void Process()
		{
		}

		public void Cancel()
		{
			isActive = false;
			tails.Dispose();
			Clear();
		}

		protected virtual void PrepareInner()
		{
		}

		protected virtual void Clear()
		{
		}

		protected Point GetPosition(GameInstance target, bool lastSeen, float lastSeenActuality = -1f)
		{
			// A player target can be located from the controller's memory of where it was last
			// seen; any other target, or lastSeen false, uses its live position.
			return target is PlayerObject && lastSeen
				? controller.memory.GetLastSeenPosition((PlayerObject)target, lastSeenActuality)
				: target.GetPosition();
		}

		protected virtual bool IsSeen(GameInstance target, float range = 0f)
		{
			if(range <= 0f)
			{
				range = player.data.visionDistance;
			}

			VisibilityBlock visible = player.level.LevelVisibility.GetVisibility(player, target, range, false);
			
			// Distance adds an OutOfRange flag to the level visibility result, so it blocks only
			// if OutOfRange is part of the AbilityBlock mask tested below.
			if(target.Distance(player) > range)
				visible |= VisibilityBlock.OutOfRange;

			return (visible & VisibilityBlock.AbilityBlock) == 0;
		}

		protected bool IsComplete(GameInstance target)
		{
			return target.GetState() >= 1f;
		}

		protected bool HasItem<T>() where T : GameCore.Common.Game.Items.BaseItem
		{
			return GetItem<T>() != null;
		}

		protected GameCore.Common.Game.Items.BaseItem GetItem<T>() where T : GameCore.Common.Game.Items.BaseItem
		{
			return player.PlayerItems.GetItemOfType<T>();
		}

		protected T NextAbility<T>(GameInstance target) where T : BaseAbility
		{
			if(target == null)
				return null;

			T ability = player.PlayerAbilities.GetAbility<T>(false);

			if(ability == null)
			{
				return null;
			}

			// When the same ability is already current on the same target, no new input is sent,
			// so repeated calls from Process do not reissue it.
			if(player.PlayerAbilities.CurrentAbility.value == ability && player.PlayerAbilities.CurrentAbilityTarget.value == target)
			{
				return ability;
			}

			controller.Player.PlayerMovement.Input(ability, target);

			return ability;
		}

		protected bool UseItem<T>() where T : GameCore.Common.Game.Items.BaseItem
		{
			return UseItem(GetItem<T>());
		}

		protected bool UseItem(GameCore.Common.Game.Items.BaseItem item)
		{
			if(item == null)
				return false;

			// Returns true whenever the item exists, whatever TriggerItem does with it.
			player.PlayerItems.TriggerItem(item, false);

			return true;
		}

		public virtual void Dispose()
		{
			if(Disposed)
				return;

			Disposed = true;

			Action = null;
			Target = null;

			// With controller cleared, player and every helper that reads it can no longer be
			// used.
			controller = null;

			tails.Dispose();
			tails = null;
		}
	}
}
