/*
 * Generic action that steers one TAbility toward the target held in that ability's
 * AvailableTargetStatus cell. Init caches the cell, PrepareInner takes its current target and
 * issues the ability, and Process reissues it every repathTime seconds while the target still has
 * a position. The action ends when the cell empties, its target changes or leaves sight, and Clear
 * cancels whatever ability is current.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Data;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.AI.Actions.Common
{
	public class AI_AbilityPath<TAbility> : AIBaseAction where TAbility : BaseAbility
	{
		protected GameInstance currentTarget;

		protected ICell<IAbilityTargetStatus> _availableTargetStatus;

		private TAbility _ability;

		private float _repathTime;

		protected float repathTime = 0.5f;

		protected TAbility currentAbility
		{
			// Fetched on first use and cached; Init reads it, so the player must already own a
			// TAbility by then.
			get { return _ability ?? (_ability = player.PlayerAbilities.GetAbility<TAbility>(false)); }
		}

		public override bool finished
		{
			// Ends when the base check ends the action, the ability offers no target, or the
			// target is out of sight or has changed.
			get { return base.finished || _availableTargetStatus.value == null || !CheckTarget(currentTarget); }
		}

		public override bool Check()
		{
			return GetTarget() != null;
		}

		public override void Init(PlayerAI player)
		{
			base.Init(player);

			_availableTargetStatus = currentAbility.AvailableTargetStatus;
		}

		protected override void PrepareInner()
		{
			currentTarget = GetTarget();

			GetAbility(currentTarget);
		}

		public override void Process()
		{
			base.Process();

			if(repathTime <= 0f)
				return;

			// The countdown starts at zero, so the first Process of a new instance reissues the
			// ability at once.
			_repathTime -= player.level.timer.deltaTime;

			if(currentTarget == null)
				return;

			// Dropping the target also makes finished true, since CheckTarget rejects null.
			if(currentTarget.GetPosition().empty) {
				currentTarget = null;
				return;
			}

			if(_repathTime > 0f)
				return;

			GetAbility(currentTarget);

			_repathTime = repathTime;
		}

		protected virtual BaseAbility GetAbility(GameInstance target)
		{
			return NextAbility<TAbility>(target);
		}

		protected virtual GameInstance GetTarget()
		{
			return _availableTargetStatus.value == null ? null : _availableTargetStatus.value.Target;
		}

		protected virtual bool CheckTarget(GameInstance target)
		{
			return target != null && IsSeen(target) && _availableTargetStatus.value != null && _availableTargetStatus.value.Target == target;
		}

		protected override void Clear()
		{
			// Cancels whichever ability is current, not only TAbility.
			var ab = player.PlayerAbilities.CurrentAbility.value;

			if(ab != null)
				ab.Cancel(false);

			currentTarget = null;
		}

		public override void Dispose()
		{
			if(Disposed)
				return;

			currentTarget = null;
			_ability = null;

			_availableTargetStatus = null;

			base.Dispose();
		}
	}
}
