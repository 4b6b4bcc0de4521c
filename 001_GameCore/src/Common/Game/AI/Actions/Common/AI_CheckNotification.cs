/*
 * Moves toward the target of the last notification whose delay has run out and whose time is still
 * positive, with AI_Move doing the pathing.
 */
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game.AI.Actions.Common
{
	public class AI_CheckNotification : AI_Move
	{
		protected override GameInstance GetTarget()
		{
			var last = player.notifications.LastMatch(CheckNotification);
			return last != null ? last.target : null;
		}

		private bool CheckNotification(MinimapNotification notif)
		{
			return notif.delay <= 0f && notif.time > 0f;
		}
	}
}
