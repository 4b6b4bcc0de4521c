/*
 * Carries one player's network traffic in both directions. For the local player it records
 * movement points and pending ability, cancel, inspect and emotion requests, then sends them on
 * each SendInput call through a send delegate that the caller supplies. On receiving a server
 * state update, ApplyUpdate deserializes every object the level knows and hands each event to its
 * target object. The position buffer and the lastSentInput counter are shared by the sending
 * methods. Start must be called before SendInput sends anything. After Dispose, SendInput does
 * nothing.
 */
using System;
using System.Collections.Generic;
using Google.Protobuf;
using GameCore.Common.Game.Abilities;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameSimulation.Utils;
using GameCore.Multiplayer;

namespace GameCore.Common.Game.Multiplayer
{
	public class PlayerRelay : IDisposable
	{
		public bool IsServer { get { return Player.isServer; } }
		public bool IsLocal { get { return Player.isLocal; } }
		public bool IsRemote { get { return Player.isRemote; } }
		public bool IsRunning { get; protected set; }
		
		/// <summary>
		/// Returns the live list, not a copy, so callers see points being trimmed and appended by
		/// SendInput.
		/// </summary>
		public List<MovePosition> PositionBuffer { get { return _positionBuffer; } }
		private List<MovePosition> _positionBuffer = new List<MovePosition>();
		/// <summary>
		/// Round-trip time cell; badConnection derives from it, and Dispose disposes it.
		/// </summary>
		public Cell<uint> RTT = new Cell<uint>();
		public Cell<float> moveInputsBufferLength = new Cell<float>();
		
		private PlayerObject Player;
		public UseAbilityInput DelayedUseAbilityInput;
		
		/// <summary>
		/// Id of the last applied UpdateStateMessage, echoed back in every MoveInput.
		/// </summary>
		private uint lastUpdate;
		/// <summary>
		/// One counter gives ids to move points and to use, cancel and inspect inputs alike. With
		/// the counter at 10 and a use-ability input pending, SendInput gives the move point 11 and
		/// the UseAbilityInput 12.
		/// </summary>
		private uint lastSentInput;
		
		/// <summary>
		/// These are mutable structs held in fields, so Fill and LoadAndClear called through the
		/// field change the stored value in place.
		/// </summary>
		UseAbility _useAbility;
		CancelAbility _cancelAbility;
		PlayerObject _inspectingPlayer;
		bool _inspectingPlayerInputPending;
		/// <summary>
		/// Zero means no emotion is pending. Only values above zero are sent, and a later
		/// AddEmotionInput before the next send overwrites an earlier one.
		/// </summary>
		int _emotionPending;

		public PlayerRelay(PlayerObject player)
		{
			Player = player;
		}

		ICell<bool> _badConnection;
		/// <summary>
		/// Value when connection to player is not good (to deal QoS stuff)
		/// </summary>
		/// <value>The bad connection.</value>
		public ICell<bool> badConnection {
			get {
				// Built lazily on first access and then reused: an RTT value of 300 or more maps
				// to true. Dispose releases it.
				return _badConnection ?? (_badConnection = RTT.Map(val => val >= 300));
			}
		}

		public void Start()
		{
			// A repeated Start is ignored while running, so the handlers are not subscribed twice.
			if (IsRunning) return;
			IsRunning = true;
			// Only the local player listens for its own ability start and cancel, so relays for
			// remote or server players never fill _useAbility or _cancelAbility.
			if (IsLocal)
			{
				Player.PlayerAbilities.AbilityStartedWaitingForServerApproval.Listen(AddUseAbilityInput).AddTo(Player.tails);
				Player.PlayerAbilities.AbilityCanceledByPlayer.Listen(AddCancelAbilityInput).AddTo(Player.tails);
			}
		}
		
		public void Stop()
		{
			// Only clears the flag so that SendInput stops; the ability subscriptions made in
			// Start stay attached.
			IsRunning = false;
		}
		
		public void Reset()
		{
			// Drops every unacknowledged point and snaps movement back to the player's current
			// position value.
			_positionBuffer.Clear();
			Player.PlayerMovement.ForceUpdate(Player.position.value);
		}

		public void AddPoint(Point point, uint id)
		{
			_positionBuffer.Add(new MovePosition {id = id, position = point});
		}

		public void ApplyUpdate(UpdateStateMessage curUpdate)
		{
			// Recorded first so that the next MoveInput reports this update as seen, even if an
			// object or event below is skipped.
			lastUpdate = curUpdate.Id;
		
			// Objects are applied before events, so event handlers see the state from this same
			// update.
			for (int i = 0, ilen = curUpdate.UpdatedObjects.Count; i < ilen; ++i) {
				var serGameObject = curUpdate.UpdatedObjects[i];
				// if object was deleted - we are not notified about that, every unknown object will not be deserialized
				var obj = Player.level.GetTarget(serGameObject.InstanceId);
				if (obj == null) continue;
				obj.Deserialize(serGameObject, 0);
			}

			// Each event is tested against the known types in turn. The first match handles it and
			// continues the loop; an event of any other type is deserialized and then ignored.
			for (int i = 0, ilen = curUpdate.Events.Count; i < ilen; ++i)
			{
				var serEvent = curUpdate.Events[i];
				var gameEvent = GameEventFactory.Create(serEvent);
				gameEvent.Deserialize(serEvent);

				var useAbilityEvent = gameEvent as UseAbilityEvent;
				if (useAbilityEvent != null)
				{
					// A direct cast: a null lookup is skipped below, but an object of a different
					// type here would throw InvalidCastException.
					var player = (PlayerObject) Player.level.GetTarget(serEvent.InstanceId);
					if(player != null){
						player.PlayerAbilities.ApplyUseAbilityEvent(useAbilityEvent);
					}
					continue;
				}

				var failedEvent = gameEvent as StartAbilityFailedEvent;
				if (failedEvent != null)
				{
					var player = (PlayerObject) Player.level.GetTarget(serEvent.InstanceId);
					if(player != null)
						player.PlayerAbilities.ApplyValidationResult(false);
					continue;
				}

				var endAbilityEvent = gameEvent as EndAbilityEvent;
				if (endAbilityEvent != null)
				{
					var player = (PlayerObject) Player.level.GetTarget(serEvent.InstanceId);
					if(player != null)
						player.PlayerAbilities.ApplyEndAbilityEvent(endAbilityEvent);
					continue;
				}

				var hitResultEvent = gameEvent as HitResultEvent;
				if (hitResultEvent != null)
				{
					var player = (PlayerObject) Player.level.GetTarget(serEvent.InstanceId);
					if(player != null)
						player.PlayerAbilities.ApplyHitResultEvent(hitResultEvent);
					continue;
				}
				
				var screamEvent = gameEvent as ScreamEvent;
				if (screamEvent != null)
				{
					var player = (PlayerObject) Player.level.GetTarget(serEvent.InstanceId);
					if(player != null)
					{
						// The event carries serialized coordinates, which are turned back into a
						// Point before the scream is built.
						var position = new Point(Point.Deserialize(screamEvent.x.value), Point.Deserialize(screamEvent.y.value));
						var scream = Scream.Create(player, (ScreamType) screamEvent.type.value, position);
						player.screamStream.Send(scream);
					}
					continue;
				}
				
				var explodeEvent = gameEvent as ExplodeEvent;
				if (explodeEvent != null)
				{
					var generator = (Generator) Player.level.GetTarget(serEvent.InstanceId);
					if(generator != null)
					{
						generator.Explode(explodeEvent.notify.value);
					}
					continue;
				}
				
				var doorBroken = gameEvent as DoorBrokenEvent;
				if (doorBroken != null)
				{
					var door = (Door) Player.level.GetTarget(serEvent.InstanceId);
					if(door != null)
					{
						door.brokenStream.Send(doorBroken.direction.value);
					}
					continue;
				}
				
				var teleportEvent = gameEvent as TeleportEvent;
				if (teleportEvent != null)
				{
					var player = (PlayerObject) Player.level.GetTarget(serEvent.InstanceId);
					if(player != null){
						// The teleport destination is the cage's position; if the cage id is
						// unknown, the player does not move.
						var cage = (Cage) Player.level.GetTarget(teleportEvent.cageId.value);
						if(cage != null)
							player.PlayerMovement.Teleport(cage.Position.value);
					}
					continue;
				}
				
				var emoEvent = gameEvent as EmotionEvent;
				if (emoEvent != null)
				{
					var player = (PlayerObject) Player.level.GetTarget(serEvent.InstanceId);
					if(player != null)
						player.ShowEmotion(emoEvent.emotion.value);
					continue;
				}
			}
		}

		public void SendInput(Action<byte, IMessage, int, bool> sendEvent)
		{
			if (Disposed) return;
			if (!IsRunning) return;
			
			// Drops every point whose id the server reports as handled; the i-- keeps the index on
			// the element that moved into the removed slot.
			for(int i =0; i < _positionBuffer.Count; i++)
			{
				var pos = _positionBuffer[i];
				if (pos.id > Player.lastHandledInput.value)
					continue;

				_positionBuffer.Remove(pos);
				i--;
			}

			// The current local position is appended with a fresh id, and the whole remaining
			// buffer is sent. Unacknowledged points are therefore resent every tick. Example: with
			// buffer ids 5, 6 and 7 and lastHandledInput at 6, points 5 and 6 are removed, 8 is
			// added, and 7 and 8 are sent.
			AddPoint(Player.PlayerMovement.localPosition.value, ++lastSentInput);
			SendMoveInput(sendEvent);

			// Ability inputs are sent after the move input, so they always get larger ids than
			// this tick's move point.
			if (_useAbility.filled) {
				SendUseAbilityInput(sendEvent);
			}

			if (_cancelAbility.filled) {
				SendCancelAbilityInput(sendEvent);
			}
			
			if (_inspectingPlayerInputPending) {
				// The flag is cleared before sending, so one request is sent once.
				_inspectingPlayerInputPending = false;
				SendInspectPlayerInput(sendEvent);
			}
			
			if (_emotionPending > 0) {
				SendEmotionInput(sendEvent);
				_emotionPending = 0;
			}
		}
		
		void SendMoveInput(Action<byte, IMessage, int, bool> sendEvent)
		{
			MoveInput eventData = new MoveInput();
			eventData.UpdateId = lastUpdate;

			// Distances start from the authoritative position. A point closer than 0.05 to the
			// last kept point is skipped, and prevPoint advances only on kept points. Example:
			// from (0,0), (0.01,0) is skipped and (1,0) is kept at distance 1, giving a buffer
			// length of 1.
			Point prevPoint = Player.position.value;
			float moveInputDistance = 0;
			for(int i =0; i < _positionBuffer.Count; i++) {
				var pos = _positionBuffer[i];
				var distance = pos.position.Distance(prevPoint);
				if (distance < 0.05f)
					continue;
				
				moveInputDistance += distance;
				
				MoveInput.Types.MoveDelta delta = new MoveInput.Types.MoveDelta();
				// The uint id is narrowed to int for the message field.
				delta.Id = (int)pos.id;
				pos.position.Serialize(delta);
				eventData.Buffer.Add(delta);
				prevPoint = pos.position;
			}
			moveInputsBufferLength.value = moveInputDistance;
			// The move message passes false as the last argument, while every other input passes
			// true.
			sendEvent((byte)NetEventCodes.Move, eventData, Player.playerData.actorNr, false);
		}

		void SendUseAbilityInput(Action<byte, IMessage, int, bool> sendEvent)
		{
			UseAbilityInput eventData = new UseAbilityInput();
			eventData.Id = ++lastSentInput;
			// Copies the stored request into the message and resets the struct, so the same
			// request is not sent on the next tick.
			_useAbility.LoadAndClear(eventData);
			sendEvent((byte)NetEventCodes.UseAbility, eventData, Player.playerData.actorNr, true);
		}

		void SendCancelAbilityInput(Action<byte, IMessage, int, bool> sendEvent) {
			CancelAbilityInput eventData = new CancelAbilityInput();
			eventData.Id = ++lastSentInput;
			_cancelAbility.LoadAndClear(eventData);
			sendEvent((byte)NetEventCodes.CancelAbility, eventData, Player.playerData.actorNr, true);
		}

		void SendInspectPlayerInput(Action<byte, IMessage, int, bool> sendEvent)
		{
			InspectPlayerInput eventData = new InspectPlayerInput();
			eventData.Id = ++lastSentInput;
			// With no player set, target id 0 is sent.
			eventData.TargetId = _inspectingPlayer?.instanceId ?? 0;
			
			sendEvent((byte)NetEventCodes.InspectPlayer, eventData, Player.playerData.actorNr, true);
		}
		
		void SendEmotionInput(Action<byte, IMessage, int, bool> sendEvent)
		{
			EmotionInput eventData = new EmotionInput();
			eventData.Emotion = _emotionPending;
			
			sendEvent((byte)NetEventCodes.MakeEmotion, eventData, Player.playerData.actorNr, true);
		}
		
		/// <summary>
		/// Handler for AbilityStartedWaitingForServerApproval. Only the latest request before the
		/// next SendInput survives, because Fill overwrites. A missing source is sent as 0.
		/// </summary>
		private void AddUseAbilityInput(BaseAbility ability, GameInstance target, GameInstance source = null)
		{
			if (ability == null) return;
			// The message is built inside a lambda, so the string is formatted only if the logger
			// calls it.
			Player.level.Logger.Log(() => $"Send UseAbilityInput: carrier \"{Player}\", {PlayerAbilities.AbilityAndTargetToString(ability, target)}, source \"{source}\"", new[] { LogSettings.Local, LogSettings.Abilities, LogSettings.Inputs });
			_useAbility.Fill(ability.ability.id, target.instanceId, source?.instanceId ?? 0);
		}

		/// <summary>
		/// Handler for AbilityCanceledByPlayer; as with use inputs, a second cancel before the next
		/// send replaces the first.
		/// </summary>
		private void AddCancelAbilityInput(BaseAbility ability, GameInstance target)
		{
			Player.level.Logger.Log(() => $"Send CancelAbilityInput: carrier \"{Player}\", {PlayerAbilities.AbilityAndTargetToString(ability, target)}", new[] { LogSettings.Local, LogSettings.Abilities, LogSettings.Inputs });
			_cancelAbility.Fill(ability.ability.id, target.instanceId);
		}

		/// <summary>
		/// Only the last player set before the next SendInput is sent.
		/// </summary>
		public void AddInspectPlayerInput(PlayerObject player) {
			_inspectingPlayerInputPending = true;
			_inspectingPlayer = player;
		}

		public void AddEmotionInput(int emotion) {
			_emotionPending = emotion;
		}
		
		public bool Disposed { get; private set; }
		/// <summary>
		/// Idempotent. Once Disposed is set, SendInput returns before it touches the nulled buffer
		/// or Player.
		/// </summary>
		public void Dispose()
		{
			if (Disposed) return;
			Disposed = true;

			_positionBuffer = null;
			
			if (RTT != null) {
				RTT.Dispose();
				RTT = null;
			}

			if (_badConnection != null)
			{
				_badConnection.Dispose();
				_badConnection = null;
			}

			Player = null;
		}
	}

	// all used fields works like read-once, so any update - just reset this cell, every field is in default state
	internal struct UseAbility {
		/// <summary>
		/// Set by Fill and cleared by LoadAndClear. SendInput sends a UseAbilityInput only while it
		/// is true.
		/// </summary>
		public bool filled;
		public int abilityId;
		public int targetId;
		public int sourceId;
		public void Fill(int ability, int target, int source)
		{
			abilityId = ability;
			targetId = target;
			sourceId = source;
			filled = true;
		}

		/// <summary>
		/// Copies the three ids into the outgoing message, then zeroes every field, so a cleared
		/// value reads as empty.
		/// </summary>
		public void LoadAndClear(UseAbilityInput input)
		{
			input.AbilityId = abilityId;
			input.TargetId = targetId;
			input.SourceId = sourceId;

			abilityId = 0;
			targetId = 0;
			sourceId = 0;
			filled = false;
		}
	}

	/// <summary>
	/// Holds one pending cancel request with the same fill-then-clear cycle as UseAbility, without
	/// a source id.
	/// </summary>
	internal struct CancelAbility {
		public bool filled;
		public int abilityId;
		public int targetId;
		public void Fill(int ability, int target)
		{
			abilityId = ability;
			targetId = target;
			filled = true;
		}

		public void LoadAndClear(CancelAbilityInput input)
		{
			input.AbilityId = abilityId;
			input.TargetId = targetId;

			abilityId = 0;
			targetId = 0;
			filled = false;
		}
	}
}
