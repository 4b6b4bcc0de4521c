/*
 * Drives the main menu panel. Awake builds the version label and wires every button: settings,
 * help, the shop, the quit dialog, and character selection for the maniac or survivor role. It
 * also locks the quests and play-with-friends buttons behind a tooltip and binds the gold label to
 * the profile's gold cell. A hidden tap counter opens the log list once secretBtn is tapped more
 * than five times in a row. Every other button and each OnEnable reset that counter. The gold
 * binding is held in _connections and released in OnDestroy.
 */
using GameCore.Common;
using AudioSystem = GameCore.Common.AudioSystem;
using GameCore.UI.CharacterSelection;
using GameCore.UI.Common;
using GameCore.UI.Map;
using GameCore.UI.Prefab;
using GameCore.UI.Shop;
using UnityEngine;

namespace GameCore.UI.MainMenu
{
	public class UIMainMenu : MonoBehaviour, IUIRootNode
	{
		public GameObject panelMainMenu;
		public UIButton exitButton;
		public UIButton settingsButton;
		public UIButton helpButton;
		public UIButton playManiacButton;
		public UIButton playSurvivorButton;
		public UIButton playWithFriendsButton;
		public UIButton questsButton;
		public Galvaro.Tools.GalvaroSimpleButton secretBtn;
		public Galvaro.Tools.GalvaroSimpleButton otherBtn;
		public UILabel labelQuestCounter;
		public UILabel labelMoney;
		public Galvaro.Tools.GalvaroSimpleButton btnGoToShop;
		public UILabel labelVersion;

		/// <summary>
		/// Resolved through the panel pool on every access rather than cached in a field.
		/// </summary>
		public static UIMainMenu instance { get { return StateMachine.PanelPool.Get<UIMainMenu>(); } }

		private int countTap;
		ConnectionCollector _connections = new ConnectionCollector();

		public static Color colorEnabled = new Color(.5f, .5f, .5f, 1);
		public static Color colorDisabled = new Color(.37f, .37f, .37f, 1);

		/// <summary>
		/// If the menu and the settings panel are both open, an exit press acts as the settings
		/// back button. Otherwise it asks for confirmation: "Нет" has no action and "Да" calls
		/// Application.Quit.
		/// </summary>
		public static void ShowQuiteDialog()
		{
			if (instance.gameObject.activeSelf && UISettings.instance.gameObject.activeSelf)
				UISettings.BackButtonAction();
			else
				UIDialogs_Standart.inst.InitDialog(
					"ВЫХОД",
					"Вы уверены, что хотите выйти из игры?",
					"Нет",
					null,
					"Да",
					Application.Quit
				);
		}

		void Awake()
		{
			// Joins the REST client's version and build, so version 1 and build 42 give "v 1.42".
			// Non-release builds append " (TEST)" at full opacity, and release builds dim the
			// label to 0.6.
			var major = Net.Rest.RestClient.Inst.version;
			var minor = Net.Rest.RestClient.Inst.build;
			labelVersion.text = "v " + major + "." + minor;
			if (!ActionManager.Instance.isReleaseVersion)
			{
				labelVersion.text += " (TEST)";
				labelVersion.alpha = 1;
			}
			else
			{
				labelVersion.alpha = .6f;
			}

			// Each handler below, other than secretBtn's, zeroes countTap, so the secret sequence
			// only counts uninterrupted taps.
			exitButton.onClick.Add(new EventDelegate(() =>
				{
					countTap = 0;
					AudioSystem.AudioManager.Play("menu_click");
					ShowQuiteDialog();
				}
			));			
			settingsButton.onClick.Add(new EventDelegate(() =>
				{
					countTap = 0;
					AudioSystem.AudioManager.Play("menu_click");
					UISettings.instance.Init();
				}
			));
			helpButton.onClick.Add(new EventDelegate(() =>
				{
					countTap = 0;
					AudioSystem.AudioManager.Play("menu_click");
					UIHelp.instance.Init();
				}
			));
			playManiacButton.onClick.Add(new EventDelegate(() =>
				{
					countTap = 0;
					AudioSystem.AudioManager.Play("menu_click");
					UICharacterSelection.instance.InitScreen(Data.Role.Maniac);
				}
			));
			playSurvivorButton.onClick.Add(new EventDelegate(() =>
				{
					countTap = 0;
					AudioSystem.AudioManager.Play("menu_click");
					UICharacterSelection.instance.InitScreen(Data.Role.Survivor);
				}
			));
			// The check is countTap > 5, so the sixth consecutive tap opens the log list with
			// every tag and starts the count again from zero.
			secretBtn.onClick.Add(new EventDelegate(() =>
				{
					countTap++;
					if (countTap > 5)
					{
						countTap = 0;
						AudioSystem.AudioManager.Play("menu_click");
						UILogList.instance.Init(UILogList.Tag.All);
					}
				}
			));
			// This button does nothing except break a secret tap sequence.
			otherBtn.onClick.Add(new EventDelegate(() =>
				{
					countTap = 0;
				}
			));
			// Opens the shop and then forces its gold section open, so gold purchases are shown
			// directly.
			btnGoToShop.onClick.Add(new EventDelegate(() =>
				{
					countTap = 0;
					AudioSystem.AudioManager.Play("menu_click");
					UIShop.instance.Init();
					UIShop.instance.OpenGoldFolderForce();
				}
			));

			// Quests and play-with-friends stay locked, and tapping their Lock object shows the
			// given message.
			SetButtonEnableStatus(playManiacButton, true);
			SetButtonEnableStatus(questsButton, false, "Задания откроются позже");
			SetButtonEnableStatus(playWithFriendsButton, false, "Игра с друзьями откроется позже");

			// Keeps the label animating toward later gold changes; the connection is disposed in
			// OnDestroy.
			UICommons.BindLabelWithTweenToCell(labelMoney, Data.Profile.Inst.value.Gold).AddTo(_connections);
		}

		public void OnEnable()
		{
			// Writes the current gold straight into the label, without waiting for a tween, each
			// time the menu is shown.
			labelMoney.text = Data.Profile.Inst.value.Gold.value.ToString();
			countTap = 0;
		}

		void OnDestroy()
		{
			_connections.Dispose();
		}

		/// <summary>
		/// Overload for enabling a button, where no deny message is needed.
		/// </summary>
		private void SetButtonEnableStatus(UIButton btn, bool isActive)
		{
			SetButtonEnableStatus(btn, isActive, null);
		}

		/// <summary>
		/// Assumes the button's parent has children named "Label" and "Lock". When active, the
		/// sprite, the default colour and the label turn white at full alpha. When inactive, both
		/// are greyed with colorDisabled and the Lock object gets a click handler. That handler
		/// plays a notification and shows denyMessage above the label for two seconds.
		/// </summary>
		private void SetButtonEnableStatus(UIButton btn, bool isActive, string denyMessage)
		{
			if (isActive)
			{
				btn.GetComponent<UI2DSprite>().color = btn.defaultColor = Color.white;
				btn.transform.parent.Find("Label").GetComponent<UILabel>().color = Color.white*0.84705883f + Color.black*9945;
				btn.transform.parent.Find("Label").GetComponent<UILabel>().alpha = 1;
			}
			else
			{
				var lockButton = btn.transform.parent.Find("Lock").GetComponent<Galvaro.Tools.GalvaroSimpleButton>();
				// Clearing first keeps repeated calls from stacking several tooltip handlers on
				// the same lock.
				lockButton.onClick.Clear();
				lockButton.onClick.Add(new EventDelegate(() =>
					{
						AudioSystem.AudioManager.Play("departure_notification");
						TooltipManager.instance.SetSpeachText(btn.transform.parent.Find("Label").gameObject, denyMessage,
							2f, TooltipManager.BubbleDir.Up_HorizontalAuto, Vector3.up*200, false);
					}
				));
				btn.GetComponent<UI2DSprite>().color = btn.defaultColor = colorDisabled;
				btn.transform.parent.Find("Label").GetComponent<UILabel>().color = colorDisabled;
			}
			// The UIButton component itself is disabled while the Lock object covering it is
			// shown, and the reverse when active.
			btn.enabled = isActive;
			btn.transform.parent.Find("Lock").gameObject.SetActive(!isActive);
			btn.transform.parent.Find("Label").GetComponent<UILabel>().UpdateNGUIText();
		}

		/// <summary>
		/// Hook that only forwards to AdsController.Show.
		/// </summary>
		public void OnAdShow()
		{
			AdsController.Show();
		}
	}
}
