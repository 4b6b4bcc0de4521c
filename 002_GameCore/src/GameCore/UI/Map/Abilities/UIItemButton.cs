/*
 * Shows one item slot. Awake is guarded so that Init can run it explicitly before Unity does; Init
 * then binds the slot cell to Fill. A click plays a sound and triggers the item for the local
 * player. The cooldown overlay follows the cooldown value, darkened unless the fill is exactly 1.
 * It pulses with a higher-pitched click when the fill falls from below 1 to zero or less.
 */
using GameCore.Common.Game.Items;
using AudioSystem = GameCore.Common.AudioSystem;
using GameCore.UI.Common;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.Map.Abilities
{
	public partial class UIItemButton : MonoBehaviour
	{
		[System.NonSerialized] public Cell<BaseItem> slot;
		public BaseItem item;
		public UI2DSprite backFrame;
		public UI2DSprite back;
		public UI2DSprite icon;
		public UI2DSprite selection;
		public UI2DSprite cooldownPanel;
		public UIButton button;
		public UILabel amount;
		public UIItemResourceBar progressBar;

		ConnectionCollector tails;
		private bool isAwaked;

		/// <summary>
		/// The guard lets Init call Awake on an object Unity has not woken yet, without adding a
		/// second OnClick handler.
		/// </summary>
		void Awake()
		{
			if (isAwaked)
				return;
			isAwaked = true;
			button.onClick.Add(new EventDelegate(OnClick));
			tails = new ConnectionCollector();
		}

		public void Init(Cell<BaseItem> slot)
		{
			Awake();
			this.slot = slot;
			slot.Bind(Fill);
		}

		/// <summary>
		/// Blanks the visuals only, leaving tails and item untouched. Clear, by contrast, also
		/// releases the subscriptions.
		/// </summary>
		public void ClearPos()
		{
			Color col = new Color(backFrame.color.r, backFrame.color.g, backFrame.color.b, 0.35f);
			backFrame.color = col;
			back.SetActiveSafe(false);
			button.GetComponent<UI2DSprite>().sprite2D = null;
			icon.sprite2D = null;
			cooldownPanel.fillAmount = 0;
			amount.text = string.Empty;
		}

		/// <summary>
		/// tails is null until Awake has run, hence the check.
		/// </summary>
		void Clear()
		{
			if (tails != null)
				tails.Dispose();
			item = null;
			back.SetActiveSafe(false);
			selection.SetActiveSafe(false);
			button.SetActiveSafe(false);
			amount.SetActiveSafe(false);
			progressBar.SetActiveSafe(false);

			backFrame.alpha = .35f;
		}

		void OnClick()
		{
			AudioSystem.AudioManager.Play("menu_click");
			LevelController.me.PlayerItems.TriggerItem(item, true);
		}

		void OnCooldownWasCahnged(float val)
		{
			var wasCoolingDown = cooldownPanel.fillAmount < 1;
			cooldownPanel.fillAmount = val;
			cooldownPanel.color = cooldownPanel.fillAmount != 1 ? new Color(0, 0, 0, .67f) : new Color(0, 0, 0, 0);
			if (wasCoolingDown && cooldownPanel.GetComponent<UI2DSprite>().fillAmount <= 0)
			{
				AudioSystem.AudioManager.Play("menu_click");
				// Raises the pitch of the source that the click just played on, so the ready sound
				// differs from an ordinary click.
				AudioSystem.AudioManager.lastUsedSource.pitch = 1.25f;
				GalvaroTweensAnimator.PlayFormStart(GetComponent<TweenScale>());
			}
		}

		void OnAmountWasChanged(int val)
		{
			amount.text = string.Empty + val;
		}
	}
}
