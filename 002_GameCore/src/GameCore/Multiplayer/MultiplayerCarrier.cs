/*
 * Scene-level entry point for multiplayer. Connect picks an offline or Photon implementation from
 * the settings and attaches it as a component, and the lobby, room and game calls are forwarded to
 * it. It also keeps the five lobby slots as cells, four survivors and then one maniac, and
 * collects connection subscriptions in tails. Connect must run before the forwarding calls, which
 * use _multiplayer without a null check.
 */
using System;
using System.Linq;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameSimulation.Core;
using GameSimulation.Utils;
using UnityEngine;
using Google.Protobuf;

namespace GameCore.Multiplayer {
	public class MultiplayerCarrier : Photon.MonoBehaviour {
		/// <summary>
		/// Set in Start, so it is null until this component's Start has run.
		/// </summary>
		public static MultiplayerCarrier instance { get; private set; }
		private IMultiplayer _multiplayer;
		[NonSerialized] public EmptyStream connectedStream = new EmptyStream();
		public ConnectionCollector tails = new ConnectionCollector();

		[NonSerialized] public CellList<PlayerSlot> slots = new CellList<PlayerSlot>();

		public ICell<bool> badConnection => _multiplayer.badConnection;
		/// <summary>
		/// Counts occupied slots; a player plus four bots gives 5.
		/// </summary>
		public int total => slots.Count(slot => slot.value != null);

		private void Start() {
			instance = this;
		}

		public bool Connect(long userId, bool reconnect = false) {
			// A reconnect needs a remembered Photon room id. Without one, nothing is created and
			// false is returned.
			if (reconnect && String.IsNullOrEmpty(PhotonMultiplayer.roomId))
				return false;

			Config.IsOfflineSimulation = SettingsController.instance.isOffline;

			if (SettingsController.instance.isOffline)
				_multiplayer = gameObject.AddComponent<OfflineMultiplayer>();
			else
				_multiplayer = gameObject.AddComponent<PhotonMultiplayer>();

			_multiplayer.Connect(userId, reconnect);

			return true;
		}

		public void JoinLobby(long userId, string username, int characterId, int rank, int level, int skillLevel) {
			// Slots 0-3 take survivors and slot 4 the maniac. Slots are cleared only in
			// Disconnect, so a second JoinLobby without it appends five more.
			for (int i = 0; i < 5; i++) {
				slots.Add(new PlayerSlot {id = i, role = (i < 4 ? Role.Survivor : Role.Maniac)});
			}

			_multiplayer.JoinLobby(userId, username, characterId, rank, level, skillLevel);
		}

		public void LeaveLobby() {
			_multiplayer.LeaveLobby();
		}

		public void FillSlot(PlayerData player) {
			// A user who already has a seat is ignored. Otherwise the first empty slot of the
			// player's role is used, and if none is free the player gets no seat.
			var found = slots.FirstMatch(slot => slot.value != null && slot.value.userId == player.userId);
			if (found != null)
				return;

			var free = slots.FirstMatch(slot => slot.value == null && slot.role == player.role);
			if (free == null) {
				return;
			}

			free.value = player;
		}

		public void FreeSlot(long userId) {
			var slot = slots.FirstMatch(s => s.value != null && s.value.userId == userId);
			if (slot == null)
				return;

			slot.value = null;
		}

		public void LeaveRoom() {
			_multiplayer.LeaveRoom();
		}

		public void PlayerReady() {
			_multiplayer.PlayerReady();
		}

		public void StartGame() {
			_multiplayer.StartGame();
		}

		public void SendInput(Action<byte, IMessage, int, bool> callback) {
			if (LevelController.me != null && LevelController.me.PlayerRelay != null && LevelController.level != null)
				LevelController.me.PlayerRelay.SendInput(callback);
		}

		public void EndGame() {
			_multiplayer.EndGame();
		}

		public void Disconnect() {
			// Slots are cleared even when no implementation exists. The implementation is
			// disconnected, disposed and its component destroyed, then tails releases
			// subscriptions such as the ones OfflineMultiplayer adds.
			slots.Clear();
			if (_multiplayer != null) {
				_multiplayer.Disconnect();
				_multiplayer.Dispose();
				Destroy(_multiplayer as Component);
				_multiplayer = null;
			}

			tails.Dispose();
		}
	}

	/// <summary>
	/// A cell that holds the seated player, or null when the slot is empty, plus the slot's fixed
	/// index and role.
	/// </summary>
	public class PlayerSlot : Cell<PlayerData> {
		public int id;
		public Role role;
	}
}
