/*
 * Drives the Repair ability at a generator. finished captures the available target status once and
 * holds it until Clear. It ends the repair when the status is done, out of range or out of sight,
 * its target is not a generator, or the ability can no longer be used; the stuck state is not
 * consulted.
 */
using UnityEngine;
using GameCore.Common.Game.Abilities;
using GameCore.Data;

namespace GameCore.Common.Game.AI.Actions.Survivor
{
	public class AI_RepairGenerator : Common.AI_AbilityPath<Repair>
	{
		private GameCore.Data.MapObjects.Generator _targetGenerator;

		private IAbilityTargetStatus _targetStatus;

		public override bool finished
		{
			get
			{
				// Captures the first available status and keeps it until Clear, so a later change
				// of target does not switch generators.
				if(_targetStatus == null)
				{
					_targetStatus = _availableTargetStatus.value;

					if(_targetStatus == null)
						return true;
				}

				if(_targetGenerator == null || _targetGenerator != _targetStatus.Target) {
					_targetGenerator = _targetStatus.Target as GameCore.Data.MapObjects.Generator;
				}

				if(_targetGenerator == null || _targetStatus.IsDone.value || !_targetStatus.IsTargetWithinAvailableRange.value || !_targetStatus.IsTargetVisiblilityValid.value)
					return true;

				if (!currentAbility.UseAllowedOrCurrent.value || !currentAbility.IsCarrierInValidState.value || !currentAbility.IsActive.value || currentAbility.IsSilent.value)
					return true;

				return false;
			}
		}

		protected override void Clear()
		{
			base.Clear();

			// Clearing both lets the next activation capture a fresh status.
			_targetGenerator = null;
			_targetStatus = null;
		}

		public override void Dispose()
		{
			if(Disposed)
				return;

			_targetGenerator = null;
			_targetStatus = null;

			base.Dispose();
		}
	}
}
