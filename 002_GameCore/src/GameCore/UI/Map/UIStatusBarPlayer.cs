/*
 * Status bar that is visible while the player is either targeted by an ability or recovering. The
 * two cells are merged and drive gameObject.SetActive. The progress cell is re-pointed at a
 * player's progress source. Heal and HealSelfLocked read healProgress, Free reads freeProgress,
 * and recovery reads RecoverProgress, each with its own icon and caption. Init runs once, and the
 * bindings it makes are disposed in OnDestroy.
 */
using System;
using GameCore.Common.Game.Abilities;
using GameCore.Data;
using UnityEngine;

namespace GameCore.UI.Map
{
	public class UIStatusBarPlayer : MonoBehaviour
	{
		public UI2DSprite sprIcoFree;
		public UI2DSprite sprIcoHeal;
		public UI2DSprite sprIcoRising;
		public UI2DSprite progress;
		public UI2DSprite sprIconHealSelfLoked;
		public UILabel text;

		public Cell<bool> IsTargetOfAbility = new Cell<bool>();
		public Cell<bool> IsRecovering = new Cell<bool>();
		private ICell<bool> _isActive;

		Cell<float> _progress = new Cell<float>();

		bool _wasInit;
		ConnectionCollector _tails = new ConnectionCollector();

		public void Init()
		{
			if (_wasInit)
				return;
			_wasInit = true;

			_progress.Bind(val =>
				{
					progress.fillAmount = val;
				}
			).AddTo(_tails);

			// Active when target || recovering, so the bar hides only when both are false.
			_isActive = IsTargetOfAbility.Merge(IsRecovering, (target, recovering) => target || recovering);
			_isActive.Bind(gameObject.SetActive).AddTo(_tails);
		}
		
		public void SetUpStatusForAbility(Type abilityType, PlayerObject player)
		{
			if (abilityType == typeof (Heal))
			{
				sprIcoHeal.gameObject.SetActiveSafe(true);
				sprIcoFree.gameObject.SetActiveSafe(false);
				sprIcoRising.gameObject.SetActiveSafe(false);
				sprIconHealSelfLoked.gameObject.SetActive(false);
				text.text = "Вас лечат";
				// SetInputCell switches the source that _progress follows; the fill binding from
				// Init then updates the sprite.
				_progress.SetInputCell(player.healProgress);
			}
			else if (abilityType == typeof(Free))
			{
				sprIcoHeal.gameObject.SetActiveSafe(false);
				sprIcoFree.gameObject.SetActiveSafe(true);
				sprIcoRising.gameObject.SetActiveSafe(false);
				sprIconHealSelfLoked.gameObject.SetActive(false);
				text.text = "Вас спасают";
				_progress.SetInputCell(player.freeProgress);
			}
			else if (abilityType == typeof(HealSelfLocked))
			{
				sprIconHealSelfLoked.gameObject.SetActive(true);
				sprIcoHeal.gameObject.SetActiveSafe(false);
				sprIcoFree.gameObject.SetActiveSafe(false);
				sprIcoRising.gameObject.SetActiveSafe(false);
				text.text = "Вы лечитесь";
				_progress.SetInputCell(player.healProgress);
			}
			else
			{
				// Other ability types leave the icons and caption from the previous setup and pin
				// the progress to a constant zero.
				_progress.SetInputCell(StaticCell<float>.Intern(0f));
			}
		}

		public void SetUpStatusForRecover(PlayerObject player)
		{
			sprIconHealSelfLoked.gameObject.SetActive(false);
			sprIcoHeal.gameObject.SetActiveSafe(false);
			sprIcoFree.gameObject.SetActiveSafe(false);
			sprIcoRising.gameObject.SetActiveSafe(true);
			text.text = "Восстановление";
			_progress.SetInputCell(player.PlayerRecover.RecoverProgress);
		}

		void OnDestroy()
		{
			_tails.Dispose();
		}
	}
}
