/*
 * Floats an ability button over a map target: a generator, a chest or a player. Init registers the
 * button by target, loads the icon by ability name and the border by the carrier's role, and
 * subscribes to the target status's Progress and IsDone cells. BindToStatus drives the shading,
 * the visibility and the caption from the status. Once the local player's current ability reports
 * done, DoneAction drops those bindings, plays the finishing tweens and freezes the follow.
 * FinishingTweens binds them again. Update lifts the button over caged survivors and enlarges its
 * hit area while the ability is current.
 */
using System.Collections.Generic;
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Controller;
using AudioSystem = GameCore.Common.AudioSystem;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.UI.Common;
using GameCore.UI.Common.Gizmos;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.Map.Abilities
{
	public class UIAbilityButton : MonoBehaviour
	{
		/// <summary>
		/// Edge length of the square button collider: sizeMin normally, and sizeMax while this
		/// ability is the local player's current one.
		/// </summary>
		const float sizeMin = 140f;
		const float sizeMax = 420f;

		public GameInstance target;
		public global::GameCore.Common.Game.Abilities.BaseAbility ability;
		public IAbilityTargetStatus status;
		public GameObject container;
		public UIButton button;
		public UI2DSprite border;
		public UILabel text;
		public TweenAlpha tweenAlphaMain;
		public TweenAlpha tweenAlphaEffect;
		public TweenScale tweenScaleContainer;
		public TweenScale tweenScaleEffect;
		public TweenFill tweenFill;
		# region static dictionary
		/// <summary>
		/// Maps each target to the first button that was initialised for it; later Init calls for
		/// the same target keep that first entry. PlayNumericAnimation uses it to find where to
		/// spawn numbers.
		/// </summary>
		private static Dictionary<GameInstance, UIAbilityButton> dictionaryElements = new Dictionary<GameInstance, UIAbilityButton>();
		private static List<UIAbilityButton> listOfElements = new List<UIAbilityButton>();
		#endregion
		PlayerObject survivalTarget;
		private float lastProgress;
		private BoxCollider btnColliderValue;
		/// <summary>
		/// Lazily caches the button's BoxCollider on first use.
		/// </summary>
		private BoxCollider btnCollider
		{
			get
			{
				if (btnColliderValue == null)
					btnColliderValue = button.GetComponent<BoxCollider>();
				return btnColliderValue;
			}
		}
		private UIFollowTarget followValue;
		private UIFollowTarget follow
		{
			get
			{
				if (followValue == null)
					followValue = gameObject.GetComponent<UIFollowTarget>();
				return followValue;
			}
		}

		ConnectionCollector _showStatusConnector = new ConnectionCollector();
		ConnectionCollector tails = new ConnectionCollector();

		/// <summary>
		/// Subscriptions made here go into tails, which OnDestroy disposes. The status bindings go
		/// separately into _showStatusConnector, so DoneAction can drop only those.
		/// </summary>
		public void Init(GameInstance target, BaseAbility ability)
		{
			if (!dictionaryElements.ContainsKey(target))
				dictionaryElements.Add(target, this);

			if (!listOfElements.Contains(this))
				listOfElements.Add(this);
			
			survivalTarget = null;
			this.target = target;
			this.ability = ability;
			this.status = ability.GetAbilityTargetStatus(target);
			text.text = ability.ability.title;
			text.color = ability.carrier.playerData.role == Role.Maniac ? UIMapNumericAnimation.inst.colorBad : UIMapNumericAnimation.inst.colorGood;
			button.normalSprite2D = Resources.Load<Sprite>("Textures/Actions/" + ability.ability.name);
			border.sprite2D = Resources.Load<Sprite>("Textures/Actions/Border" + ability.carrier.playerData.role);
			button.onClick.Add(new EventDelegate(OnClick));

			// The border shows 1 - progress, or progress itself when revertUIProgress is set. With
			// tween fill, one direction animates (a rise, or a fall when reverted) and the other
			// snaps. Duration scales with the distance: duration 4, last 0.25, new 0.5 gives |0.5
			// - 0.75| × 4 = 1 second. A repeated value is ignored.
			status.Progress.ListenUpdates(val =>
				{
					if (ability.useTweenFillProgress)
					{
						if (val == lastProgress)
							return;
						if (ability.revertUIProgress)
						{
							if (val < lastProgress)
							{
								tweenFill.from = border.fillAmount;
								tweenFill.to = 1 - val;
								tweenFill.duration = ability.duration * Mathf.Abs(tweenFill.to - (1 - lastProgress));
								tweenFill.tweenFactor = 0;
								tweenFill.Sample(0, false);
								tweenFill.PlayForward();
								tweenFill.enabled = true;
							}
							else
							{
								border.fillAmount = 1 - val;
								tweenFill.enabled = false;
							}
						}
						else if (val > lastProgress)
						{
							tweenFill.from = border.fillAmount;
							tweenFill.to = 1 - val;
							tweenFill.duration = ability.duration * Mathf.Abs(tweenFill.to - (1 - lastProgress));
							tweenFill.tweenFactor = 0;
							tweenFill.Sample(0, false);
							tweenFill.PlayForward();
							tweenFill.enabled = true;
						}
						else
						{
							border.fillAmount = 1 - val;
							tweenFill.enabled = false;
						}
						lastProgress = val;
					}
					else if (!tweenAlphaMain.enabled && !status.IsDone.value || !container.activeSelf)
					{
						if (ability.revertUIProgress)
							border.fillAmount = val;
						else
							border.fillAmount = 1 - val;
					}
					else
					{
						border.fillAmount = 0;
					}
				}
			).AddTo(tails);
			BindToStatus();
			status.IsDone.ListenUpdates(
				val =>
				{
					// Only the button whose ability is the local player's current ability plays
					// the done animation.
					if (val && LevelController.me.PlayerAbilities.CurrentAbility.value == ability)
					{
						DoneAction();
					}
				}, Priority.Normal
			).AddTo(tails);

			//positioning check different UIs
			follow.offsetPosition = Vector3.zero;
			//generator
			Generator generator = target as Generator;
			if (generator != null)
			{
				follow.relativePosition = Vector3.up*80;
				return;
			}
			//chest
			Chest chest = target as Chest;
			if (chest != null)
			{
				follow.relativePosition = Vector3.up*50;
				return;
			}
			//player
			PlayerObject player = target as PlayerObject;
			if (player != null)
			{
				if (player.playerData.role == Role.Maniac)
					follow.relativePosition = Vector3.up*100;
				else
				{
					survivalTarget = player;
					follow.relativePosition = Vector3.up * 150;
				}
				return;
			}
		}

		/// <summary>
		/// Bindings go into _showStatusConnector so DoneAction can cut them without touching the
		/// Progress and IsDone listeners.
		/// </summary>
		void BindToStatus()
		{
			status.StatusObjectHasToBeColored.BindGraph(val =>
				{
					border.shader = !val ? ResourceCollection.ShadersCollection.inst.shaderGray : ResourceCollection.ShadersCollection.inst.shaderColored;
					button.GetComponent<UI2DSprite>().shader = !val ? ResourceCollection.ShadersCollection.inst.shaderGray : ResourceCollection.ShadersCollection.inst.shaderColored;
				}
			).AddTo(_showStatusConnector);
			status.StatusObjectHasToBeShown.BindGraph(show => // show/hide container
				{
					// On a change of visibility, the tweens are reset and the follow is unfrozen.
					// When becoming visible, the fill is restored from the current progress,
					// because no listener ran with the value while the container was hidden.
					if (container.activeSelf != show)
					{
						if (!show)
							OnDisable();
						else
						{
							OnEnable();
							border.fillAmount = ability.revertUIProgress ? status.Progress.value : 1 - status.Progress.value;
						}
					}
					container.SetActiveSafe(show);
				}
			).AddTo(_showStatusConnector);
			status.StatusObjectHasToShowText.BindGraph(showtext => // show/hide text
				{
					text.SetActiveSafe(showtext);
				}
			).AddTo(_showStatusConnector);
		}



		/// <summary>
		/// The status bindings are disposed first so they cannot hide the container during the
		/// finishing animation. The button is then forced visible, its fill emptied and its
		/// position frozen in place.
		/// </summary>
		void DoneAction()
		{
			_showStatusConnector.Dispose();
			container.SetActiveSafe(true);
			AudioSystem.AudioManager.Play("menu_click");
			GalvaroTweensAnimator.PlayFormStart(tweenAlphaMain, tweenScaleContainer, tweenAlphaEffect, tweenScaleEffect);
			border.fillAmount = 0;
			follow.isFreezed = true;
		}

		/// <summary>
		/// Restores the status bindings that DoneAction disposed.
		/// </summary>
		public void FinishingTweens()
		{
			BindToStatus();
		}

		/// <summary>
		/// Disabling does the same as enabling: the tweens return to their null state and the
		/// follow is unfrozen.
		/// </summary>
		void OnDisable()
		{
			OnEnable();
		}
		

		void OnEnable()
		{
			GalvaroTweensAnimator.SetNull(tweenAlphaMain, tweenScaleContainer, tweenAlphaEffect, tweenScaleEffect);
			follow.isFreezed = false;
		}

		void Update()
		{
			// Everything below runs only for a live survivor target on a level that is not being
			// disposed, so the collider resizing also applies only to survivor buttons.
			if (survivalTarget == null || survivalTarget.Disposed || survivalTarget.level == null || survivalTarget.level.Disposing)
				return;
			if (survivalTarget != null)
			{
				if (!follow.isFreezed)
				{
					// A caged survivor gets an extra 100 upward offset, so the button rises above
					// them.
					if (survivalTarget.state.value == PlayerState.Locked)
						follow.offsetPosition = Vector3.up * 100;
					else
						follow.offsetPosition = Vector3.zero;
				}
			}
			if (ability.CurrentTargetStatus != null && LevelController.me.PlayerAbilities.CurrentAbility.value == ability)
			{
				// Grows the collider only from exactly sizeMin. It shrinks back once the ability
				// stops being current or has no target status.
				var size = btnCollider.size;
				if (size.x == sizeMin)
					btnCollider.size = Vector3.one * sizeMax;
			}
			else
			{
				if (btnCollider.size.x != sizeMin)
					btnCollider.size = Vector3.one * sizeMin;
			}
		}

		void OnDestroy()
		{
			button.onClick.Remove(new EventDelegate(OnClick));
			tails.Dispose();
		}

		void OnClick()
		{
			// An inactive ability plays a notification and posts its disabledText in grey.
			// Pressing the status that is already being targeted only plays the notification.
			// Otherwise the ability and target go to the local player's movement input.
			if (!ability.IsActive.value)
			{
				AudioSystem.AudioManager.Play("departure_notification");
				UIDialogs.AddMessageToList("[8F8F8FFF]" + ability.disabledText);
				return;
			}

			if (LevelController.me.PlayerAbilities.CurrentAbilityTargetStatus.value == status)
			{
				AudioSystem.AudioManager.Play("departure_notification");
				return;
			}

			AudioSystem.AudioManager.Play("menu_click");
			MoveController move = LevelController.instance.characterController.gameObject.GetComponent<MoveController>();
			move.playerObject.PlayerMovement.Input(ability, target);
		}

		/// <summary>
		/// The value is scaled to a percentage and rounded, and the size is 50 + 5 × |percent|. For
		/// example 0.2 gives "20" at size 150 flagged good, and -0.1 gives "-10" at size 100
		/// flagged bad. A value that rounds to 0, such as 0.004, still shows "0" at size 50 flagged
		/// good.
		/// </summary>
		public static void PlayNumericAnimation(GameInstance target, float value)
		{
			if (value == 0 || !dictionaryElements.ContainsKey(target))
				return;
			var roundedValue = Mathf.RoundToInt(value * 100);
			if (roundedValue > 0)
				UIMapNumericAnimation.inst.Init("" + roundedValue, 50 + 5 * roundedValue, dictionaryElements[target].transform, roundedValue >= 0);
			else
				UIMapNumericAnimation.inst.Init("" + roundedValue, 50 - 5 * roundedValue, dictionaryElements[target].transform, roundedValue >= 0);
		}
	}
}
