/*
 * Walks to a random level point, wrapped in a spawned MapPoint so AI_Move can treat it as a
 * target.
 */
using GameCore.Data;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.AI.Actions.Common
{
	public class AI_Explore : AI_Move
	{
		protected override GameInstance GetTarget()
		{
			Point point = controller.Player.level.GetRandomPoint();
			return MapPoint.Spawn(point);
		}
	}
}
