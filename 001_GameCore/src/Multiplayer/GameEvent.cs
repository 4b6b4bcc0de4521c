using GameCore.Data;

namespace GameCore.Multiplayer
{
	/// <summary>
	/// Base of the game events the server adds to update messages. instanceId names the object the
	/// event is about; each subclass writes its GameEventArgument cells into the info's data map
	/// under their own indexes.
	/// </summary>
	public abstract class GameEvent
	{
		public int instanceId;

		public abstract GameEventType EventType { get; }

		protected virtual void AddData(GameEventInfo info)
		{
		}

		protected virtual void GetData(GameEventInfo info)
		{
		}

		public GameEventInfo Serialize()
		{
			var info = new GameEventInfo
			{
				InstanceId = instanceId,
				EventType = EventType
			};
			AddData(info);
			return info;
		}

		public void Deserialize(GameEventInfo info)
		{
			instanceId = info.InstanceId;
			GetData(info);
		}
	}
}
