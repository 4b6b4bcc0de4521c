/*
 * Runs a match locally: an in-process Simulation plays the server, and its events reach
 * OnEventCall through the GameHost.OnEventCall hook set in Connect. JoinLobby builds the local
 * player from the profile inventory, picks a random map and fills every empty slot with a bot,
 * then starts JoinCoro. JoinCoro calls StartGame every two real-time seconds until StartGameCoro,
 * once the room checks out, clears _joinCoro, wires the level-ready and end-game listeners and
 * starts RunCoro. RunCoro then feeds collected input into the simulation until Dispose clears the
 * player.
 */
using System.Collections;
using System.Linq;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI.LevelUp;
using GameCore.UI.Rewards;
using GameSimulation.Core;
using GameSimulation.Utils;
using UniRx;
using UnityEngine;
using Google.Protobuf;
using Random = UnityEngine.Random;

namespace GameCore.Multiplayer {
	public class OfflineMultiplayer : MonoBehaviour, IMultiplayer {
		/// <summary>
		/// Passed to the Simulation and also sets RunCoro's input interval: 50 / 1000f gives 0.05
		/// seconds between sends.
		/// </summary>
		const int SEND_RATE = 50;

		private PlayerData _currentPlayer;
		private Simulation _simulation;
		private Coroutine _joinCoro;

		/// <summary>
		/// Offline play has no link to lose, so this cell always holds false.
		/// </summary>
		public ICell<bool> badConnection => StaticCell<bool>.Intern(false);

		public void Connect(long userId, bool reconnect) {
			MultiplayerCarrier.instance.connectedStream.Send();
			GameHost.OnEventCall = OnEventCall;
		}

		public void JoinLobby(long userId, string username, int characterId, int rank, int level, int skillLevel) {
			_simulation = new Simulation(new GameHost(), SEND_RATE);
			var aiSettings = Resources.Load<TextAsset>(string.Format("config/ai")).text;
			_simulation.Init(aiSettings);

			_currentPlayer = new PlayerData {
				actorNr = 1,
				userId = userId,
				username = username,
				characterId = characterId,
				rank = rank,
				level = level,
				skillLevel = skillLevel,
			};

			foreach (var itemSlot in Profile.Inst.value.Characters.Get(characterId).Inventory.GetAll()) {
				var item = itemSlot.Object.value;
				// Empty inventory slots still add a blank ItemSlot, so each entry keeps the
				// position of its inventory slot.
				_currentPlayer.items.Add(item != null
					? new ItemSlot {
						item = item.Id,
						count = item.Count.value
					}
					: new ItemSlot());
			}

			MultiplayerCarrier.instance.FillSlot(_currentPlayer);

			// The map is picked at random from all Map values and stored as an int for the state
			// machine before the room is restored.
			var map = EnumUtil.GetValues<Map>().Random();
			var room = new Room(map);
			GameCore.Common.StateMachine.currentMap = (int) map;
			_simulation.RestoreRoom(room.RoomId);
			_simulation.JoinRoom(_currentPlayer);

			// The other places go to bots of the player's rank and level.
			foreach (var slot in MultiplayerCarrier.instance.slots.Where(s => s.value == null).ToList()) {
				// Bot fields derive from the slot id: slot 0 gives actorNr 2, userId -1 and the
				// name "Bot 1", next to the local player's actorNr 1.
				var bot = new PlayerData {
					actorNr = slot.id + 2,
					userId = -slot.id - 1,
					username = "Bot " + (slot.id + 1),
					characterId = Config.Inst.GetRandomCaracter(slot.role).id,
					rank = rank,
					level = level,
					isFilled = true,
					isBot = true,
					ready = true
				};
				MultiplayerCarrier.instance.FillSlot(bot);
				_simulation.JoinRoom(bot);
			}

			// Runs on ActionManager rather than this component, and the handle is kept so
			// StartGameCoro can end the retry loop by nulling it.
			_joinCoro = ActionManager.Instance.StartCoroutine(JoinCoro());
		}

		public void LeaveRoom() {
			_simulation.LeaveRoom(_currentPlayer.userId);
		}

		public void Disconnect() {
			LevelController.instance.Reset();
			GameCore.Common.StateMachine.State = GameCore.Common.StateMachine.GameState.Reward;
		}

		public void LeaveLobby() {
			MultiplayerCarrier.instance.Disconnect();
		}

		public void Dispose() {
			_currentPlayer = null;
			_joinCoro = null;

			_simulation?.Dispose();
			_simulation = null;
			// Clearing the hook keeps simulation events from reaching this instance after its
			// state is gone.
			GameHost.OnEventCall = null;
		}

		public void PlayerReady() {
			_simulation.PlayerReady(_currentPlayer.actorNr);
		}

		public void StartGame() {
			Config.OfflineUserId = Profile.Inst.value.UserId.value;
			ActionManager.Instance.StartCoroutine(StartGameCoro());
			GameCore.Common.StateMachine.Instance.InitGame();
		}

		public void EndGame() {
			_simulation.PlayerEndGame(_currentPlayer.actorNr);
		}

		private void OnEventCall(byte eventCode, object content) {
			switch (eventCode) {
				case (byte) InternalEventCode.Init:
					var msgStart = StartGameMessage.Parser.ParseFrom((byte[]) content);
					LevelController.instance.Output(ActionManager.GameAction.Start, msgStart);
					break;
				case (byte) InternalEventCode.Update:
					var msgUpdate = UpdateStateMessage.Parser.ParseFrom((byte[]) content);
					LevelController.me.PlayerRelay.ApplyUpdate(msgUpdate);
					LevelController.instance.Output(ActionManager.GameAction.Update);
					break;
				case (byte) InternalEventCode.EndGameMessage:
					var msgEnd = EndGameMessage.Parser.ParseFrom((byte[]) content);
					StartCoroutine(EndGameCoro(msgEnd));
					break;
			}
		}

		private IEnumerator EndGameCoro(EndGameMessage endGameEvent) {
			UILevelUp.locked = true;
			UIRewards.instance.Prepare(LevelController.me.playerData.characterId);
			LevelController.instance.Output(ActionManager.GameAction.End, endGameEvent);
			yield break;
		}

		private IEnumerator StartGameCoro() {
			// StartGame may run before JoinLobby has made the simulation, so this waits frame by
			// frame for it and a valid room.
			while (_simulation == null || !_simulation.CheckRoom())
				yield return null;

			var mapAsset = Resources.Load<TextAsset>(string.Format("levels/{0}", _simulation.Map)).text;
			var levelData = JsonUtility.FromJson<LevelData>(mapAsset);
			_simulation.StartGame(levelData);

			// AddTo ties both subscriptions' lifetime to the carrier's tails collection.
			_simulation.LevelReady.Listen(() => { LevelController.instance.Init(_simulation.level); }).AddTo(MultiplayerCarrier.instance.tails);
			_simulation.OfflineGameEnded.Listen(msg => StartCoroutine(EndGameCoro(msg))).AddTo(MultiplayerCarrier.instance.tails);
			// A null handle ends JoinCoro's loop after its current wait, so StartGame stops
			// repeating.
			_joinCoro = null;
			_simulation.StartCoroutine(RunCoro());
			_simulation.StartGame();
		}

		private IEnumerator RunCoro() {
			// Dispose nulls _currentPlayer, which ends this loop at its next check.
			while (_currentPlayer != null) {
				MultiplayerCarrier.instance.SendInput(SendInputAction);
				yield return WaitForSecondsCoro.Wait(SEND_RATE / 1000f);
			}
		}

		/// <summary>
		/// Only move, use-ability and cancel-ability inputs reach the simulation; any other message
		/// type is dropped.
		/// </summary>
		private void SendInputAction(byte actorNr, IMessage msg, int param, bool reliable) {
			if (msg is MoveInput) {
				_simulation.GameMoveInput(actorNr, (MoveInput) msg);
			}
			else if (msg is UseAbilityInput) {
				_simulation.GameUseAbilityInput(actorNr, (UseAbilityInput) msg);
			}
			else if (msg is CancelAbilityInput) {
				_simulation.GameCancelAbilityInput(actorNr, (CancelAbilityInput) msg);
			}
		}

		private IEnumerator JoinCoro() {
			// Waits one frame before the first StartGame call.
			yield return null;
			while (_joinCoro != null) {
				StartGame();
				yield return new WaitForSecondsRealtime(2f);
			}
		}
	}
}
