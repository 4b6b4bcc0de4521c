/*
 * Drives one player's movement every frame and keeps a locally simulated position in step with the
 * player's networked position. Start chooses a role. Server-side local players and bots steer the
 * local position toward targets and write it into the player's position and rotation. Local
 * clients steer the same way but do not write back. Remote players chase incoming network
 * positions with a catch-up speed and snap when they fall too far behind. Input methods set a
 * final target and request a path; SelectTargetCoro turns path points into the current target, and
 * a move coroutine steps toward it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCore.Common.Game.Abilities;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;
using GameSimulation.Utils;

namespace GameCore.Common.Game.Movement
{
    public class PlayerMovement : IDisposable
    {
        /// <summary>
        /// Distances are in map units and times in seconds as read from the level timer's
        /// deltaTime; STILL_MOVING is how long speed keeps being reported after the last position
        /// change.
        /// </summary>
        private const float STILL_MOVING = 0.1f;
        private const float MIN_DIST_TO_SLOW = 3f;
        private const float DIST_TO_STOP = 5f;
        private const float DIST_TO_START_MOVING_FROM_ABILITY = 2f;
        private const float _arriveDistance = .2f;
		private const float _followDistance = 1.5f;
		/// <summary>
		/// _followDistance and _syncDistance bound the remote catch-up band: between 1.5 and 4
		/// behind, the speed bonus grows toward _maxSpeedMod, and from 4 on the remote hands off to
		/// SyncPosition; _minSyncDistance is the server's snap threshold.
		/// </summary>
		private const float _syncDistance = 4f;
		private const float _minSyncDistance = 1.5f;
		private const float _maxSpeedMod = 0.15f;
		private const float _speedModTime = 0.5f;


		/// <summary>
		/// Most methods do nothing while this is false, and each coroutine loop ends on its next
		/// iteration after Stop.
		/// </summary>
		public bool IsRunning { get; protected set; }
        public bool IsServer { get { return Player.isServer; } }
        public bool IsLocal { get { return Player.isLocal; } }
        public bool IsRemote { get { return Player.isRemote; } }
        public bool IsBot { get { return Player.IsBot; } }
        private ICell<float> _finalSpeed;
        private ICell<float> finalSpeed
        {
            get
            {
                // Built once, on first read. It merges base speed with the length of the buffered
                // move input, so movement slows and then halts as the buffer backs up. Below 3 the
                // full speed is kept and from 5 on it is 0. In between it falls linearly: a buffer
                // of 4 gives speed × (5 − 4) / 2, half speed, and a buffer of 3 gives full speed,
                // so there is no jump.
                return _finalSpeed ?? (_finalSpeed = Player.speed.Merge(Player.PlayerRelay.moveInputsBufferLength, (speed, bufferDist) =>
                {
                    if (bufferDist < MIN_DIST_TO_SLOW) return speed;
                    if (bufferDist >= DIST_TO_STOP) return 0f;
                    return speed * (DIST_TO_STOP - bufferDist) / 2f;
                }));
            }
        }


        public PlayerObject Player;
        public bool MovingInput;
        /// <summary>
        /// False when no final target is set; otherwise true within 0.2 of it.
        /// </summary>
        public bool arrived { get { return !_finalTarget.value.empty && _localPosition.value.Distance(_finalTarget.value) < _arriveDistance; } }
        /// <summary>
        /// A path is being followed while points remain or while a path request is still
        /// unanswered.
        /// </summary>
        public bool followingPath { get { return !_path.IsEmpty || _waiting; } }
        /// <summary>
        /// Local players count as moving while movement input is held; remote players count as
        /// moving for STILL_MOVING seconds after their last local position change, counted down by
        /// MovementCoro.
        /// </summary>
        public bool StillMoving { get { return (IsLocal && MovingInput) || (IsRemote && _stillMoving > 0f); } }
        public bool EndingPath { get { return _endingPath; } }
        public object Controller;


        /// <summary>
        /// Carries each position written by ForceUpdate and each remote catch-up step, for
        /// listeners that must follow without smoothing.
        /// </summary>
        public Stream<Point> forceUpdate = new Stream<Point>();
        /// <summary>
        /// Starts true; for remote players Start drives it from the inverse of the networked
        /// position's Unknown flag.
        /// </summary>
        private Cell<bool> _positionKnown = new Cell<bool>(true);
        public ICell<Point> localPosition { get { return _localPosition; } }
        private Cell<Point> _localPosition = new Cell<Point>();
        public ICell<short> localRotation { get { return _localRotation; } }
        private Cell<short> _localRotation = new Cell<short>();
        /// <summary>
        /// The local move coroutine steps toward _currentTarget, which SelectTargetCoro fills from
        /// the next path point or from _finalTarget; the remote coroutine, arrived and StopMovement
        /// use _finalTarget directly.
        /// </summary>
        private Cell<Point> _currentTarget = new Cell<Point>(); //текущая цель
        private Cell<Point> _finalTarget = new Cell<Point>(); //финальная цель
        private bool _waiting;
        private float _stillMoving;
        private bool _endingPath;
        private float _curSpeedMod = 0f;
        /// <summary>
        /// Gap between the networked position and the local one; it is created in Start and
        /// released in Dispose.
        /// </summary>
        private ICell<float> _syncDistCell;

        private PlayerPath _path = new PlayerPath();
        public bool waiting => _waiting;

        public ICell<bool> KnowPosition { get { return _positionKnown; } }

        public LogSettings GetPeerTypeLogSettings()
        {
            return IsServer ? LogSettings.Server : IsLocal ? LogSettings.Local : LogSettings.Remote;
        }

        /// <summary>
        /// Static and shared by all instances, so assigning another validator or pathfinder changes
        /// movement for every player.
        /// </summary>
        public static IMovementValidator movementValidator = new BaseMovementValidator();
        
        public static IPathfinder pathfinder = new BasePathfinder();

        public PlayerMovement(PlayerObject player)
        {
            Player = player;
        }

        public void Start()
        {
            // A second Start while running is ignored, so coroutines and bindings are not doubled.
            if (IsRunning) return;
            IsRunning = true;
            // The local position starts at the networked position, and the facing is a random
            // angle from the level's random source.
            _localPosition.value = Player.position.value;
            _localRotation.value = Player.level.random.GetRandomAngle();
            _currentTarget.value = Point.Empty;
            _finalTarget.value = Point.Empty;
            Player.level.scheduler.StartCoroutine(MovementCoro());

            // Each change to either position re-evaluates the gap and lets SyncPosition decide
            // whether to snap.
            _syncDistCell = Player.Position.Merge(localPosition, (sPos, lPos) => sPos.Distance(lPos));
            _syncDistCell.ListenUpdates(SyncPosition).AddTo(Player.tails);

            // Server-side local players own the authoritative state: local position and rotation
            // are bound into the player's cells, and each new current target turns the player to
            // face it.
            if (IsServer && IsLocal)
            {
                _localPosition.Bind(pos => Player.position.value = pos).AddTo(Player.tails);
                _localRotation.Bind(rot => Player.rotation.value = rot).AddTo(Player.tails);
                _currentTarget.ListenUpdates(val =>
                {
                    if (!val.empty)
                    {
                        SetRotation(Convert.ToInt16(localPosition.value.Direction(val)));
                    }
                });
                Player.level.scheduler.StartCoroutine(SelectTargetCoro());
                Player.level.scheduler.StartCoroutine(MoveToTargetLocalCoro());
            }
            else if (IsLocal)
            {
                // Local clients keep their position to themselves and do not turn toward targets
                // closer than 0.05.
                _currentTarget.ListenUpdates(val =>
                {
                    if (!val.empty && val.Distance(_localPosition.value) >= 0.05f)
                    {
                        SetRotation(Convert.ToInt16(localPosition.value.Direction(val)));
                    }
                });
                Player.level.scheduler.StartCoroutine(SelectTargetCoro());
                Player.level.scheduler.StartCoroutine(MoveToTargetLocalCoro());
            }
            else if (IsRemote)
            {
                // When a remote's networked position becomes known again, the local position jumps
                // to it through ForceUpdate.
                _positionKnown.SetInputCell(Player.position.Unknown.Map(val => !val));
                _positionKnown.Bind(val =>
                {
                    if (val) ForceUpdate(Player.position.value);
                })
                .AddTo(Player.tails);
                
                // Each incoming position becomes the final target that MoveToTargetRemoteCoro
                // chases. The exception is a targeted ability in progress while the player is
                // already within 2 of its target point.
                Player.position.ListenUpdates(pos =>
                {
                    if (Player.PlayerAbilities.CurrentAbility.value != null && !Player.PlayerAbilities.CurrentAbilityTargetPoint.value.empty)
                    {
                        if(Player.position.value.Distance(Player.PlayerAbilities.CurrentAbilityTargetPoint.value) < DIST_TO_START_MOVING_FROM_ABILITY) return;
                    }
                    SetFinalTarget(pos);
                })
                .AddTo(Player.tails);
                Player.rotation.ListenUpdates(rot =>
                {
                    // During a targeted ability, network rotations are ignored because the facing
                    // comes from the ability target point listener below.
                    if (Player.PlayerAbilities.CurrentAbility.value != null && !Player.PlayerAbilities.CurrentAbilityTargetPoint.value.empty) return;
                    SetRotation(rot);
                })
                .AddTo(Player.tails);
                
                Player.PlayerAbilities.CurrentAbilityTargetPoint.ListenUpdates(point =>
                {
                    // An empty target point restores range checks on the networked position; a
                    // point at least 0.05 away lifts them and turns the player toward it.
                    if (point.empty)
                    {
                        Player.position.IgnoreRange = false;
                    } 
                    else
                    {
                        if(point.Distance(localPosition.value) < 0.05f) return;
                        Player.position.IgnoreRange = true;
                        SetRotation((short) localPosition.value.Direction(point));
                    }
                })
                .AddTo(Player.tails);
				
				// Remote players run only the catch-up coroutine and do no path selection.
				Player.level.scheduler.StartCoroutine(MoveToTargetRemoteCoro());
			}
            else if (IsBot)
            {
                // Bots are wired like server-side local players.
                _localPosition.Bind(pos => Player.position.value = pos).AddTo(Player.tails);
                _localRotation.Bind(rot => Player.rotation.value = rot).AddTo(Player.tails);
                _currentTarget.ListenUpdates(val =>
                {
                    if (!val.empty)
                    {
                        SetRotation(Convert.ToInt16(localPosition.value.Direction(val)));
                    }
                });
                Player.level.scheduler.StartCoroutine(SelectTargetCoro());
                Player.level.scheduler.StartCoroutine(MoveToTargetLocalCoro());
            }
        }

        public void Stop()
        {
            // Only clears the flag; listeners attached in Start are not removed here.
            IsRunning = false;
        }

        public void Teleport(Point pos)
        {
            // Jumps to pos and notifies forceUpdate listeners, then clears targets and path so
            // nothing pulls the player back.
            ForceUpdate(pos);
            StopMovement(StopReason.ArrivedAtPathEndPoint);
        }

        public bool Input(BaseAbility ability, GameInstance target)
        {
            if (!IsRunning) return false;
            // Ability input is accepted only from local players and bots.
            if (!IsLocal && !IsBot) return false;
            if (!Player.PlayerAbilities.AllowUseAbility.value) return false;
            
            // If the ability can be used after closing in, the ability system moves toward its use
            // position and stops this movement on arrival. In every case the player is then sent
            // toward the target's current position.
            var targetStatus = ability.GetAbilityTargetStatus(target);

            if (targetStatus.CanGetCloserAndTrigger.value)
            {
                Player.PlayerAbilities.StartMovingToUsePosition(ability, target, () =>
                {
                    StopMovement(StopReason.ArrivedAtPathEndPoint);
                });
            }
            
            return InputInternal(target.Position.value);
        }

        public bool Input(Point point)
        {
            if (!IsRunning) return false;
            return InputInternal(point);
        }
		
		/// <summary>
		/// Starts the search at once with a ready-made request, without waiting for an unanswered
		/// one as InputInternal does.
		/// </summary>
		public bool Input(BasePath path)
		{
			if (!IsRunning) return false;
			FindPath(path);
			return true;
		}

		private bool InputInternal(Point point)
        {
            if (!IsRunning) return false;
            if (Player.stunned.value) return false;
            
            // The final target is set first so arrived can be checked; a point within 0.2 stops
            // movement instead of searching.
            SetFinalTarget(point);
            if (arrived)
            {
                StopMovement(StopReason.ArrivedAtPathEndPoint);
                return false;
            }
			
			// The search runs in a coroutine so it can wait for any unanswered request; every path
			// through this method returns false.
			var path = pathfinder.ConstructPath(localPosition.value, point, PathType.Simple);
			Player.level.scheduler.StartCoroutine(FindPathCoro(path));
            return false;
        }
		
		private IEnumerator FindPathCoro(BasePath path)
		{
			// An escaped player yields once before the search goes on.
			if (Player.isEscaped.value) yield return null;

			// Holds the new request until the previous one is answered, so only one is outstanding
			// at a time.
			while (waiting)
			{
				yield return WaitForNextUpdateCoro.Wait();
			}
			FindPath(path);
		}

		public void SetPosition(Point position)
        {
            if (!IsRunning) return;
            _localPosition.value = position;
        }
		
		public void ForceUpdate(Point position)
		{
			if (!IsRunning) return;
			// Unlike SetPosition, this also notifies forceUpdate listeners.
			_localPosition.value = position;
			forceUpdate.Send(position);
		}

		public void SetRotation(short rotation)
        {
            if (!IsRunning) return;
            _localRotation.value = rotation;
        }

        public void SetFinalTarget(Point target)
        {
            if (!IsRunning) return;
            _finalTarget.value = target;
        }

        public void FindPath(BasePath path)
        {
            if (!IsRunning) return;
            // _waiting stays true until the pathfinder calls OnPathFound; BasePathfinder calls it
            // before returning, so with BasePathfinder the flag clears within this call.
            _waiting = true;
            pathfinder.FindPath(Player, path, OnPathFound);
        }

        private void OnPathFound(List<Point> points)
        {
            if (!IsRunning) return;
            _waiting = false;
            // The current target is reset so SelectTargetCoro takes the first new point. The final
            // target becomes the last point, or stays empty if no points came back.
            _currentTarget.value = Point.Empty;
            _path.Clear();
            for (int i = 0, count = points.Count; i < count; i++)
            {
                _path.Add(points[i]);
            }
            _finalTarget.value = _path.GetLast();
        }

        public void StopMovement(StopReason stopReason)
        {
            if (!IsRunning) return;
            _endingPath = false;

            // A joystick stop keeps both targets. Instead it cancels an approach to an ability's
            // use position, or cancels a repeatable ability that is Using in offline simulation or
            // Repeating online.
            if (stopReason == StopReason.UsedJoystick)
            {
                var abilityState = Player.PlayerAbilities.CurrentAbilityState.value;
                var curAbility = Player.PlayerAbilities.CurrentAbility.value;
                if (abilityState == PlayerAbilities.AbilityStates.MovingToUsePosition)
                {
                    Player.PlayerAbilities.CancelMovingToUsePosition();
                }
                else if (curAbility != null && curAbility.repeatable)
                {
                    if ((Config.IsOfflineSimulation && abilityState == PlayerAbilities.AbilityStates.Using) || (!Config.IsOfflineSimulation && abilityState == PlayerAbilities.AbilityStates.Repeating))
                    {
                        Player.PlayerAbilities.CurrentAbility.value.Cancel(false);
                    }
                }
            }
            else
            {
                // Every other reason clears both targets; the path is cleared for every reason.
                _currentTarget.value = Point.Empty;
                _finalTarget.value = Point.Empty;
            }
            

            _path.Clear();
        }

        private void SyncPosition(float dist)
        {
            // Local players, including server-side local ones, never snap. Remote players snap
            // only beyond 4 and the server only beyond 1.5. A player that is neither local, remote
            // nor server snaps on any change.
            if (IsLocal) return;
            if (IsRemote && dist <= _syncDistance) return;
            if (IsServer && dist <= _minSyncDistance) return;

            ForceUpdate(Player.position.value);
        }

        private IEnumerator SelectTargetCoro()
        {
            while (IsRunning)
            {
                // The ending flag drops once the player arrives or has no current target, which
                // lets the final target be copied again.
                if (_endingPath && (arrived || _currentTarget.value.empty)) _endingPath = false;
                if (!Player.isRecovering)
                {
                    if (!_path.IsEmpty)
                    {
                        // Consumes path points within 1 of the player, so the target becomes the
                        // first point at least 1 away. For a player at the origin with points at
                        // 0.5 and 3, the 0.5 point is used up and 3 becomes the target. Once the
                        // path runs out, _endingPath keeps the last point as target until arrival.
                        while ((_currentTarget.value.empty || localPosition.value.Distance(_currentTarget.value) < 1f) && !_path.IsEmpty)
                        {
                            _currentTarget.value = _path.GetPointAndStep();
                        }
                        if (_path.IsEmpty) _endingPath = true;
                    } 
                    else if (!followingPath && !_endingPath)
                    {
                        // With no path and no unanswered request, the current target mirrors the
                        // final target.
                        _currentTarget.value = _finalTarget.value;
                    }
                }
                yield return WaitForNextUpdateCoro.Wait();
            }
        }

        private IEnumerator MoveToTargetLocalCoro()
        {
            while (IsRunning)
            {
                var moved = false;
                // Movement waits for the start timer, a current target, the end of recovery and
                // the ability system's permission.
                var canMove = Player.startTimer.value <= 0f && !_currentTarget.value.empty && !Player.isRecovering && Player.PlayerAbilities.AllowMovement.value;
                if (canMove)
                {
                    var dt = Player.level.timer.deltaTime;

                    // The step toward the target is capped at finalSpeed × deltaTime; at speed 5
                    // and 0.02 s it moves at most 0.1 per frame.
                    var movement = (_currentTarget.value - _localPosition.value).Limit(finalSpeed.value * dt);
                    // The validator may alter the step. apply is true on clients and false on the
                    // server, and Controller carries the validator's state between calls.
                    movement = movementValidator.ValidateMovement(Player, movement, dt, !IsServer, ref Controller);
                    _localPosition.value += movement;
                    moved = movement.Length() > 0.01;
                }
                // Speed is still reported for STILL_MOVING seconds after the last position change,
                // so a single frame without a step does not report zero.
                Player.speedStream.Send(moved || _stillMoving > 0f ? finalSpeed.value : 0f);

                if (arrived)
                {
                    StopMovement(StopReason.ArrivedAtPathEndPoint);
                }

                yield return WaitForNextUpdateCoro.Wait();
            }
        }
		
		private IEnumerator MoveToTargetRemoteCoro()
		{
			while (IsRunning)
			{
				var moved = false;
				if (!_finalTarget.value.empty)
				{
					var dt = Player.level.timer.deltaTime;
					var toTarget = _finalTarget.value - _localPosition.value;
					var distToTarget = toTarget.Length();
					// At speed 6 and a 0.02 s frame, the bonus changes by 0.02 × 0.5 × 0.15 × 6 =
					// 0.009 per frame, so it reaches the 0.15 cap in about 17 frames.
					var modChange = dt * _speedModTime * _maxSpeedMod * Player.speed.value;
					if (distToTarget >= _followDistance && distToTarget < _syncDistance)
					{
						_curSpeedMod += modChange;
						if (_curSpeedMod > _maxSpeedMod) _curSpeedMod = _maxSpeedMod;
					}
					else if (distToTarget >= _syncDistance)
					{
						// From 4 on, the remote hands off to SyncPosition, which snaps only when
						// the gap exceeds 4, and does not step this frame.
						SyncPosition(distToTarget);
						yield return WaitForNextUpdateCoro.Wait();
						continue;
					}
					else
					{
						_curSpeedMod -= modChange;
						if (_curSpeedMod <= 0f) _curSpeedMod = 0f;
					}
					// The step uses base speed raised by the bonus and is capped at the remaining
					// distance.
					var speed = Player.speed.value * (1 + _curSpeedMod) * dt;
					var maxTraveled = Math.Min(toTarget.Length(), speed);
					var travel = toTarget.Limit(maxTraveled);
					_localPosition.value += travel;
					forceUpdate.Send(_localPosition.value);
					// Rotation is derived from travel only while no network rotation is known and
					// the step exceeds 0.05.
					if (IsRemote && Player.rotation.Unknown.value && travel.Length() > 0.05f)
					{
						SetRotation((short)travel.Direction());
					}
					moved = toTarget.Length() > 0f;
					// Within 0.01 the final target is cleared, which stops stepping and resets the
					// bonus on the next frame.
					if (_finalTarget.value.Distance(_localPosition.value) <= 0.01f)
					{
						_finalTarget.value = Point.Empty;
					}
				}
				else
				{
					_curSpeedMod = 0f;
				}

				Player.speedStream.Send(moved || _stillMoving > 0f ? Player.speed.value : 0);
				yield return WaitForNextUpdateCoro.Wait();
			}
		}
		
		private IEnumerator MovementCoro()
        {
            // Every position change restarts the countdown that StillMoving and the speed reports
            // read.
            localPosition.ListenUpdates(_ => _stillMoving = STILL_MOVING).AddTo(Player.tails);
            while (IsRunning)
            {
                _stillMoving -= Player.level.timer.deltaTime;
                yield return WaitForNextUpdateCoro.Wait();
            }
        }

        public bool Disposed { get; private set; }
        public void Dispose()
        {
            // A second call returns at once.
            if (Disposed) return;

            Disposed = true;
            
            // Player, the cells and the stream are set to null after disposal, and the path's
            // nodes go back to the shared pool.
            Player = null;
            _syncDistCell.DisposeSafe(ref _syncDistCell);
            _localPosition.Dispose();
            _localPosition = null;
            _localRotation.Dispose();
            _localRotation = null;
            _currentTarget.Dispose();
            _currentTarget = null;
            _finalTarget.Dispose();
            _finalTarget = null;
            forceUpdate.Dispose();
            forceUpdate = null;
            _path.Clear();
            _path = null;
            Controller = null;
        }
    }
}
