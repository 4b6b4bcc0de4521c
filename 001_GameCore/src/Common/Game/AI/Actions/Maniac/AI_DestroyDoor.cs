/*
 * Drives the BreakDoor ability at the door taken from the ability's available target. finished
 * caches the door and its target status, fetching a new status only when the target changes. It
 * ends the action when the door opens, the break is done, the target turns invalid, out of range
 * or out of sight, or the ability can no longer be used.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Data;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.AI.Actions.Maniac
{
	public class AI_DestroyDoor : Common.AI_AbilityPath<BreakDoor>
	{
		private Door _door;
		private IAbilityTargetStatus _status;

		public override bool finished
		{
			get
			{
				if(currentAbility == null)
					return true;

				if(currentTarget == null)
					return true;

				if(_door != currentTarget) _door = (Door)currentTarget;
				if(_door == null || _door.opened.value)
					return true;

				if(_status == null || _status.Target != _door) {
					_status = currentAbility.GetAbilityTargetStatus(currentTarget);
				}

				if(_status.IsDone.value)
					return true;

				if(!_status.IsTargetValid.value || !_status.IsTargetWithinAvailableRange.value || !_status.IsTargetVisiblilityValid.value)
					return true;

				if(!currentAbility.UseAllowedOrCurrent.value || !currentAbility.IsCarrierInValidState.value || !currentAbility.IsActive.value || currentAbility.IsSilent.value)
					return true;

				return false;
			}
		}

		protected override BaseAbility GetAbility(GameInstance target)
		{
			return NextAbility<BreakDoor>(target);
		}

		public override void Dispose()
		{
			if(Disposed)
				return;

			_door = null;
			_status = null;

			base.Dispose();
		}
	}
}
