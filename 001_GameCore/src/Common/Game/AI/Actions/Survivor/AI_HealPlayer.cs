/*
 * Drives the Heal ability entirely through AI_AbilityPath behaviour.
 */
using UnityEngine;
using GameCore.Data;
using GameCore.Tools;
using GameCore.Common.Game.Abilities;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.AI.Actions.Survivor
{
	public class AI_HealPlayer : Common.AI_AbilityPath<Heal>
	{ }
}
