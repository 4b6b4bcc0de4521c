/*
 * Walks to a random exit once the level's power is on. The picker built in Init accepts every
 * exit, and AI_Move ends the walk when the player stops moving or the target is lost.
 */
using UnityEngine;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;

/// <summary>
/// Покинуть уровень
/// </summary>
namespace GameCore.Common.Game.AI.Actions.Survivor
{
	public class AI_EscapeLevel : Common.AI_Move
	{
		private AITargetPicker<Exit> _targetPicker;

		public override void Init(PlayerAI player)
		{
			base.Init(player);

			_targetPicker = new AITargetPicker<Exit>(
				controller.Player,
				() => controller.Player.level.exits,
				(Exit exit) => true,
				controller.Player.level.random.GetRandomFromRange
			);
		}

		public override bool Check()
		{
			return player.level.powerOn.value && _targetPicker.HasTarget();
		}

		protected override GameInstance GetTarget()
		{
			return _targetPicker.GetRandom();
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
