/*
 * Walks to a random generator that is not repaired, only while the level's power is off. The
 * picker filter reuses CheckTarget, so one rule both selects a generator and ends the move: once
 * it is repaired or the player is within 1.8 of it, finished becomes true and it is no longer
 * offered.
 */
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game.AI.Actions.Common
{
	public class AI_MoveGenerator : AI_Move
	{
		private AITargetPicker<Generator> _targetPicker;

		public override void Init(PlayerAI player)
		{
			base.Init(player);

			// Picks randomly among the generators CheckTarget accepts: not yet repaired and not
			// already within reach.
			_targetPicker = new AITargetPicker<Generator>(
				controller.Player, 
				()=>controller.Player.level.generators,
				(Generator gen) => CheckTarget(gen),
				controller.Player.level.random.GetRandomFromRange
			);
		}

		public override bool Check()
		{
			return _targetPicker.HasTarget() && !player.level.powerOn.value;
		}

		protected override GameInstance GetTarget()
		{
			return _targetPicker.GetRandom();
		}

		protected override bool CheckTarget(GameInstance target)
		{
			var generator = (Generator)target;
			return base.CheckTarget(target) && !generator.repaired.value && generator.Distance(player) > 1.8f;
		}

		public override void Dispose()
		{
			if(Disposed)
				return;

			_targetPicker.DisposeSafe(ref _targetPicker);

			base.Dispose();
		}
	}
}
