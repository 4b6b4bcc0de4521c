/*
 * Holds the latest throw announced on the player's throw stream and spawns it as a flying object
 * when Throw is called. Init must run before any throw arrives.
 */
using UnityEngine;
using GameCore.Data;
using GameCore.Tools;
using GameCore.Data.Info;
using GameCore.Tools.Physic;

namespace GameCore.Common.Game {
	public class ThrowController : MonoBehaviour
	{
		private AnimationController _animator;
		private PlayerObject _player;
		private ThrowInfo _pendingThrow;

		public void Init(AnimationController animator)
		{
			_animator = animator;
			_player = animator.playerObject;
			_player.throwStream.Listen((info)=>{
                _pendingThrow = info;
            }, Priority.IGNORE).AddTo(_player.tails);
			
		}

		public void Throw()
		{
			// Only the last info received since the previous Throw is kept, and clearing it means
			// repeated calls spawn nothing.
			if(_pendingThrow == null) {
				return;
			}
			FlyingObject.Create(_pendingThrow);

			_pendingThrow = null;
		}
	}
}
