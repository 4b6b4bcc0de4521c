/*
 * Same as AI_MovePlayer, but allowed only once the level's power is on.
 */
using GameCore.Data;

namespace GameCore.Common.Game.AI.Actions.Common
{
	public class AI_MoveEscapePlayer : AI_MovePlayer
	{
		public override bool Check()
		{
			return player.level.powerOn.value && GetTarget() != null;
		}
	}
}
