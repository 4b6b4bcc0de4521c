/*
 * Switches the character panel's lower folder between the Items, Parameters and Skills tabs and
 * styles the tab buttons. PrepareButtons, called from UICharacterSelection.InitScreen, lays the
 * buttons out and opens the Items tab. Clicks change the private state property, whose setter
 * hides every element list, shows the chosen one and restyles each button. The switcher also
 * follows UICharacterSelection.characterSelected down to the frame's character, so the shop button
 * opens the survivor or maniac shop folder for that character.
 */
using System.Collections.Generic;
using GameCore.Common.AudioSystem;
using GameCore.Data;
using GameCore.UI.Shop;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.CharacterSelection
{

	public class UICharacterSelection_CategorySwitcher : MonoBehaviour
	{
		private const string colorBlueName = "#5F697EFF";

		private const float positionY = 75;
		private const float positionLeftX = -355;
		private const float positionRightX = 355;
		private const float positionDiv =235;

		[Header(" == Кнопки категорий == ", order = 1)]
		public GalvaroSimpleButton btnItems;
		public GalvaroSimpleButton btnParameters;
		public GalvaroSimpleButton btnSkills;
		public GalvaroSimpleButton btnShop;
		
		[Header(" == Спрайты == ", order = 1)]
		public UI2DSprite sprFolderActive;
		public UI2DSprite sprFolderDisactive;
		public UI2DSprite sprFolderSpecialActive;
		public UI2DSprite sprFolderSpecialDisactive;
		public List<GalvaroSimpleButton> btnsDontChangeColor = new List<GalvaroSimpleButton>();

		[Header(" == Списки элементов инвенторя == ", order = 1)]
		public List<GameObject> listElementsItems = new List<GameObject>();
		[Header(" == Списки элементов параметров == ", order = 1)]
		public List<GameObject> listElementsParametrs = new List<GameObject>();
		[Header(" == Списки элементов скилов == ", order = 1)]
		public List<GameObject> listElementsSkills = new List<GameObject>();

		private Color color;

		/// <summary>
		/// Looked up as a component on the same object as the selection panel.
		/// </summary>
		public static UICharacterSelection_CategorySwitcher instance
		{
			get { return UICharacterSelection.instance.GetComponent<UICharacterSelection_CategorySwitcher>(); }
		}

		ConnectionCollector _connections = new ConnectionCollector();
		ConnectionCollector _selectedCharFrameConnections = new ConnectionCollector();
		ConnectionCollector _charFrameConnections = new ConnectionCollector();

		/// <summary>
		/// Buttons sit 235 units apart starting from x = -355: Items at -355, Parameters at -120,
		/// Skills at 115 and Shop at 350, all at y = 75.
		/// </summary>
		public void PrepareButtons()
		{
			var x = positionLeftX;
			GetBtnObj(btnItems).SetActiveSafe(true);
			SetBtnPos(btnItems,x);
			x += positionDiv;
			// Opens the Items tab each time the screen is prepared; the setter ignores it if Items
			// is already current.
			state = States.Items;

			SetBtnPos(btnParameters, x );
			x += positionDiv;

			SetBtnPos(btnSkills, x);
			x += positionDiv;

			SetBtnPos(btnShop, x);
			btnShop.transform.parent.localPosition += new Vector3(0, 3);
		}

		private void Awake()
		{
			btnItems.onClick.Add(new EventDelegate(() =>
			{
				AudioManager.Play("menu_click");
				state = States.Items;
			}));
			btnParameters.onClick.Add(new EventDelegate(() =>
			{
				AudioManager.Play("menu_click");
				state = States.Parameters; }));
			btnSkills.onClick.Add(new EventDelegate(() =>
			{
				AudioManager.Play("menu_click");
				state = States.Skills;
			}));
			// The default shop handler opens the survivor folder; OnCharacterChanged replaces it
			// once a character arrives.
			btnShop.onClick.Add(new EventDelegate(() =>
			{
				AudioManager.Play("menu_click");
				UIShop.instance.Init();
				UIShop.instance.OpenItemsSurvivorFolderForce();
			}));


			color = new Color();
			// Parsed once into the label color used for inactive buttons.
			ColorUtility.TryParseHtmlString(colorBlueName, out color);

			UICharacterSelection.characterSelected.Bind(OnCharacterFrameChanged).AddTo(_connections);
		}

		void OnCharacterFrameChanged(UICharacterSelection_CharacterFrame frame)
		{
			_charFrameConnections.Dispose();
			if (frame == null)
				return;
			frame.Character.Bind(OnCharacterChanged).AddTo(_charFrameConnections);
		}

		/// <summary>
		/// Clears the shop handlers and then adds one, so exactly one remains. It captures this
		/// character to choose the survivor or maniac folder.
		/// </summary>
		void OnCharacterChanged(ICharacter character)
		{
			btnShop.onClick.Clear();
			btnShop.onClick.Add(new EventDelegate(() =>
			{
				AudioManager.Play("menu_click");
				UIShop.instance.Init();
				if (character.Role == Role.Survivor)
				{
					UIShop.instance.OpenItemsSurvivorFolderForce();
				}
				else
				{
					UIShop.instance.OpenItemsManiacFolderForce();
				}
			}));
		}

		enum States
		{
			None,
			Items,
			Parameters,
			Skills,
			Shop
		}

		States stateValue;

		States state
		{
			get { return stateValue; }
			set
			{
				// The early return means lists are touched only on a real change; the default None
				// lets the first assignment through.
				if (value == stateValue)
					return;
				
				stateValue = value;
				foreach (var item in listElementsItems)
				{
					item.SetActiveSafe(false);
				}
				foreach (var item in listElementsParametrs)
				{
					item.SetActiveSafe(false);
				}
				foreach (var item in listElementsSkills)
				{
					item.SetActiveSafe(false);
				}

				// None and Shop leave all three lists hidden.
				switch (stateValue)
				{
					case States.Items:
						foreach (var item in listElementsItems)
						{
							item.SetActiveSafe(true);
						}

						break;
					case States.Parameters:
						foreach (var item in listElementsParametrs)
						{
							item.SetActiveSafe(true);
						}
						break;
					case States.Skills:
						foreach (var item in listElementsSkills)
						{
							item.SetActive(true);
						}
						break;
				}

				// Each button shows active styling only for the current tab.
				SetBtnState(btnItems, stateValue == States.Items);
				SetBtnState(btnSkills, stateValue == States.Skills);
				SetBtnState(btnParameters, stateValue == States.Parameters);
				SetBtnState(btnShop, stateValue == States.Shop);
			}
		}

		void OnSelectedCharFrameChanged(UICharacterSelection_CharacterFrame charFrame)
		{
			_selectedCharFrameConnections.Dispose();
		}

		void SetBtnPos(GalvaroSimpleButton btn, float x)
		{
			btn.transform.parent.localPosition = Vector3.right * x + Vector3.up * positionY;
		}

		GameObject GetBtnObj(GalvaroSimpleButton btn)
		{
			return btn.transform.parent.gameObject;
		}


		/// <summary>
		/// Expects the button's parent to carry a UI2DSprite and children named EnableIco,
		/// DisableIco and Label; buttons in btnsDontChangeColor are skipped. Inactive buttons get
		/// the inactive folder sprite and the parsed label color, while the active one gets the
		/// active folder sprite and white text.
		/// </summary>
		void SetBtnState(GalvaroSimpleButton btn, bool isActive)
		{
			if (btnsDontChangeColor.Contains(btn)) return;
			btn.transform.parent.GetComponent<UI2DSprite>().sprite2D = !isActive ? sprFolderDisactive.sprite2D : sprFolderActive.sprite2D;
			btn.transform.parent.Find("EnableIco").gameObject.SetActiveSafe(isActive);
			btn.transform.parent.Find("DisableIco").gameObject.SetActiveSafe(!isActive);
			btn.transform.parent.Find("Label").GetComponent<UILabel>().color = !isActive ? color : Color.white;
		}

		void OnDestroy()
		{
			_connections.Dispose();
			_selectedCharFrameConnections.Dispose();
		}
	}
}
