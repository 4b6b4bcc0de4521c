/*
 * Does nothing and reports itself finished at once.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Data;

namespace GameCore.Common.Game.AI.Actions.Common
{
	public class AI_Idle : AIBaseAction
	{
		public override bool finished
		{
			get { return true; }
		}
	}
}
