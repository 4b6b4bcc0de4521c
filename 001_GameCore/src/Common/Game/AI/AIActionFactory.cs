/*
 * Builds an action object by reflection from a type name joined from the action's Class and Target
 * values.
 */
using GameCore.Tools;
using static GameCore.Data.GameDataStorage;

namespace GameCore.Common.Game.AI
{
	public static class AIActionFactory
	{
		public static Actions.AIBaseAction CreateAction(AIAction action)
		{
			return ReflectionUtil.Instantiate<Actions.AIBaseAction>($"GameCore.Common.Game.AI.Actions.{action.Class}{action.Target}");
		}
	}
}
