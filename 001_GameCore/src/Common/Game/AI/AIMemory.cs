/*
 * Keeps, for each level player, the last position where the carrier saw them and the memory clock
 * time of that sighting. Analyze must run first: it rebuilds the table with one fresh entry per
 * player, and UpdatePlayerInfo indexes that table directly. Step advances the clock and counts
 * down the refresh timer. Fill then records every player for whom the visibility check with 8f
 * returns None.
 */
using System;
using System.Collections.Generic;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game.AI
{
	public class AIMemory: IDisposable
	{
		private Level _level;
		private PlayerObject _carrier;

		private float time;
		private float updateTime;

		public AIMemory(PlayerObject carrier, Level level)
		{
			_level = level;
			_carrier = carrier;
		}

		private Dictionary<PlayerObject, AIPlayerState> playersStates = new Dictionary<PlayerObject, AIPlayerState>();

		public void Analyze()
		{
			playersStates.Clear();
			_level.players.ForEach(
				playerObject =>
					{
						var aiPlayerState = new AIPlayerState();
						playersStates.Add(playerObject, aiPlayerState);
					});
		}

		public void Step(float delta)
		{
			time += delta;
			updateTime -= delta;
		}

		public void Fill(Point point)
		{
			// Fill runs at most once per 0.5 s of stepped time; updateTime starts at zero, so the
			// first call always runs.
			if (updateTime > 0) return;
			updateTime = 0.5f;
			for(int i = 0 ; i < _level.players.Count ; i++)
			{
				FillPlayer(_level.players[i],point);
			}
		}

		private void FillPlayer(PlayerObject playerObject, Point point)
		{
			if (_level.LevelVisibility.GetVisibility(_carrier, playerObject, 8f, false) != VisibilityBlock.None) return;
			UpdatePlayerInfo(playerObject);
		}

		public void UpdateInfo(GameInstance target)
		{
			var player = target as PlayerObject;
			if (player != null)
			{
				UpdatePlayerInfo(player);
			}
		}

		public void UpdatePlayerInfo(PlayerObject player)
		{
			playersStates[player].lastSeenPosition = player.GetPosition();
			playersStates[player].lastSeenTime = time;
		}

		public Point GetLastSeenPosition(PlayerObject player, float actualTime = -1f)
		{
			if (player == null) return Point.Empty;
			if (!playersStates.ContainsKey(player)) return Point.Empty;
			var playerState = playersStates[player];
			// A non-positive actualTime accepts any sighting; otherwise the sighting must be at
			// most actualTime old, e.g. time 10 and lastSeenTime 9 pass with actualTime 2 but not
			// with 0.5.
			if (actualTime <= 0f || (time - playerState.lastSeenTime <= actualTime))
				return playerState.lastSeenPosition;

			return Point.Empty;
		}

		#region IDisposable implementation
		public bool Disposed { get; private set; }
		public void Dispose()
		{
			if (Disposed) return;
			Disposed = true;

			playersStates.Clear();
			playersStates = null;

			_level = null;
			_carrier = null;
		}

		#endregion
	}

	class AIPlayerState
	{
		public Point lastSeenPosition;
		/// <summary>
		/// Starts far in the past so an unseen player fails any positive age limit until first
		/// recorded.
		/// </summary>
		public float lastSeenTime = -100.0f;
	}
}
