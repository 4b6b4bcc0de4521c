/*
 * Turns animation step events into footstep sounds and footprint records for one player. Init must
 * run first to supply the animator and its player. Each Step call with an offset from -1 to 1
 * plays a randomized 3D footstep. For a nonzero offset on a visible player, it also sends a Step
 * to the level's steps stream.
 */
using System;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;
using UnityEngine;
using GameCore.Common;
using GameCore.Common.AudioSystem;

namespace GameCore.Common.Game {
	public class StepController : MonoBehaviour {
		private AnimationController _animator;
		private PlayerObject _player;

		public void Init(AnimationController animator)
		{
			_animator = animator;
			_player = animator.playerObject;
		}

		/// <summary>
		/// The offset's sign picks the foot: a positive offset is the right foot with a flipped
		/// print, a negative one the left foot, and zero only makes a sound.
		/// </summary>
		public void Step(int offset)
		{
			if(offset >= -1 && offset <= 1) {
				AudioManager.Play("Footstep");
				AudioManager.AddSound3D(AudioManager.lastUsedSource, transform);
				// Scales the clip's volume by a factor from 0.7 to 1.0; a random value of 0.5
				// gives 0.85 of the original volume.
				AudioManager.lastUsedSource.volume *= 0.7f + UnityEngine.Random.value * 0.3f;
				if(offset >= -1) {
					AudioManager.lastUsedSource.pitch = 0.8f + UnityEngine.Random.value * 0.2f;
				} else {
					AudioManager.lastUsedSource.pitch = 1 + UnityEngine.Random.value * 0.2f;
				}
			}

			if(offset == 0) {
				return;
			}

			// Invisible players make sound but leave no footprints.
			if (_player.PlayerProperties.invisibility.value) {
				return;
			}


			var footLocation = offset >= 0 ? _animator.footRight : _animator.footLeft;
			var step = new Step();
			
			step.player = _player;
			step.state = step.player.state.value;
			step.position = footLocation.position.ConvertTopDownTo2D();
			step.rotation = _player.PlayerMovement.localRotation.value;
			step.flip = offset > 0;
			LevelController.instance.steps.Send(step);
		

		}

	}
}
