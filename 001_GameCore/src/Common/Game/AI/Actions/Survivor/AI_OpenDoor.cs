/*
 * Drives the OpenGate ability at its available target once the level's power is on.
 */
using UnityEngine;
using GameCore.Data;
using GameCore.Tools;
using GameCore.Common.Game.Abilities;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.AI.Actions.Survivor
{
	public class AI_OpenDoor : Common.AI_AbilityPath<OpenGate>
	{
		public override bool Check()
		{
			return player.level.powerOn.value && base.Check();
		}
	}
}
