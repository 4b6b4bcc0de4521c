using System;

namespace GameCore.Multiplayer
{
	/// <summary>
	/// Picks the event class for a received GameEventInfo; the caller then calls Deserialize.
	/// </summary>
	public static class GameEventFactory
	{
		public static GameEvent Create(GameEventInfo info)
		{
			switch (info.EventType)
			{
				case GameEventType.Ability:
					return new UseAbilityEvent();
				case GameEventType.Explosion:
					return new ExplodeEvent();
				case GameEventType.Scream:
					return new ScreamEvent();
				case GameEventType.HitResult:
					return new HitResultEvent();
				case GameEventType.DoorBroken:
					return new DoorBrokenEvent();
				case GameEventType.Teleport:
					return new TeleportEvent();
				case GameEventType.AbilityEnded:
					return new EndAbilityEvent();
				case GameEventType.AbilityStartFailed:
					return new StartAbilityFailedEvent();
				case GameEventType.Emotion:
					return new EmotionEvent();
				default:
					throw new ArgumentOutOfRangeException(nameof(info), info.EventType, "Unknown game event type");
			}
		}
	}
}
