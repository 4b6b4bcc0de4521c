/*
 * Drives the character selection panel. InitScreen is the entry point: it runs the one-time Awake
 * setup, fills seven frames for the requested role with owned characters and then unowned config
 * characters, selects the profile's stored character, and rebinds the role-specific chain.
 * Selection flows through reactive cells: characterSelected holds the highlighted frame, and that
 * frame's Character cell drives OnCharacterChanged, which records the choice in the profile and
 * redraws the title and portrait. Each link keeps its own ConnectionCollector and disposes it
 * before binding again, so only the current frame and character stay subscribed. The character
 * frames and the 4x5 inventory grid are each cloned from one template object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCore.Common.AudioSystem;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net.Rest;
using GameCore.Tools;
using GameCore.UI.Common;
using GameCore.UI.Lobby;
using JetBrains.Annotations;
using ResourceCollection;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.CharacterSelection
{


	public class UICharacterSelection : MonoBehaviour, IUIRootNode
	{
		/// <summary>
		/// Number of character frames. InitFramesElements creates exactly this many and InitScreen
		/// indexes listOfCharFrames from 0 to 6, so both depend on this value.
		/// </summary>
		const int framesCharacterCount = 7;
		/// <summary>
		/// Prepended to the character's name in the title label.
		/// </summary>
		const string colorGrayName = "[8d8d8b]";

		/// <summary>
		/// Resolved through the state machine's panel pool on every access rather than cached.
		/// </summary>
		public static UICharacterSelection instance
		{
			get { return StateMachine.PanelPool.Get<UICharacterSelection>(); }
		}
		

		/// <summary>
		/// Role currently shown; only InitScreen writes it, and the parameterless InitScreen
		/// reopens the screen with it.
		/// </summary>
		private static readonly Cell<Role> ChosenRole = new Cell<Role>();
		public static ICell<Role> CurrentRole { get { return ChosenRole; } }
		/// <summary>
		/// Frame currently highlighted; admin buttons read its charId, and the category switcher
		/// subscribes to it as well.
		/// </summary>
		public static readonly Cell<UICharacterSelection_CharacterFrame> characterSelected = new Cell<UICharacterSelection_CharacterFrame>();
		public const float nearDistance = 100f;
		static List<UICharacterSelection_CharacterFrame> listOfCharFrames = new List<UICharacterSelection_CharacterFrame>();

		public static Vector3 GetRelativeLocalPosition(Transform item)
		{
			return GalvaroComonTool.GetRelativeLocalPosition(item, instance.transform);

		}

		/// <summary>
		/// Converts both transforms into this panel's local space through GetRelativeLocalPosition
		/// and compares their distance against nearDistance; the bound is inclusive.
		/// </summary>
		public static bool ChecknearDistance(Transform item_1, Transform item_2)
		{
			return Vector3.Distance(GetRelativeLocalPosition(item_1), GetRelativeLocalPosition(item_2)) <= nearDistance;
		}


		public Shader shaderColored { get { return ShadersCollection.inst.shaderColored; } }
		public Shader shaderGray { get { return ShadersCollection.inst.shaderGray; } }

		public UIButton btnBack;
		public UIButton btnStartGame;
		public UIWidget wgtFrameSelection;
		public UILabel labelTitleText;
		public UI2DSprite sprCharacter;
		public UILabel goldValue;
		public UICharacterSelection_Rating ratingSurvivor;
		public UICharacterSelection_Rating ratingManiac;
		[Header(" == АДМИНСКИЕ КНОПКИ == ", order = 1)]
		public GalvaroSimpleButton btnAdminLevelUp;
		public GalvaroSimpleButton btnAdminCharReset;
		public GalvaroSimpleButton btnAdminInventoryClear;
		public GalvaroSimpleButton btnAdminRankUp;
		public GalvaroSimpleButton btnAdminRankDown;
		public GalvaroSimpleButton btnAdminUpgradeSkill;
		public GalvaroSimpleButton btnAdminResetSkill;

		[Header(" == Переменные для экрана инвентаря == ", order = 1)]
		public GameObject objItemFrameElement;
		[Header(" == Префабы == ", order = 1)]
		public GameObject objPrefabItemElement;
		public Color SkillItemCounterColor;
		public Color ItemCounterColor;

		bool isAwaked;

		ConnectionCollector _connections = new ConnectionCollector();
		ConnectionCollector _concreteRoleConnections = new ConnectionCollector();
		ConnectionCollector _selectedCharacterFrameConnections = new ConnectionCollector();
		ConnectionCollector _characterConnections = new ConnectionCollector();

		/// <summary>
		/// Guarded by isAwaked because InitScreen calls Awake directly and Unity calls it too;
		/// whichever runs first does the setup, so frames are not cloned twice and button handlers
		/// are not added twice.
		/// </summary>
		void Awake()
		{
			if (isAwaked) return;
		
			isAwaked = true;
			Profile.Inst.value.Gold.Bind(val => { goldValue.text = val.ToString(); }).AddTo(_connections);
			InitFramesElements();
			InitButtons();

			goldValue.BindLabelWithTweenToCell(Profile.Inst.value.Gold).AddTo(_connections);
		}

		#region RoleChanged

		/// <summary>
		/// Called from InitScreen after the frames are filled. It drops the previous subscription
		/// to characterSelected before binding again, so repeated InitScreen calls keep a single
		/// handler.
		/// </summary>
		void OnRoleChanged(Role role)
		{
			_concreteRoleConnections.Dispose();

			UICharacterSelection_InventoryElement.SelectElement(null);
			if (ChosenRole.value == Role.Maniac)
			{
				// Adding (-x - 500) to x sets x to exactly -500 and keeps y and z: with x = 120,
				// 120 + (-620) = -500. The survivor branch does the same with -460.
				sprCharacter.transform.localPosition += Vector3.right * ( -sprCharacter.transform.localPosition.x - 500f);
				ratingSurvivor.SetActiveSafe(false);
				ratingManiac.SetActiveSafe(true);

			}
			else
			{
				sprCharacter.transform.localPosition += Vector3.right * ( -sprCharacter.transform.localPosition.x - 460f);
				ratingManiac.SetActiveSafe(false);
				ratingSurvivor.SetActiveSafe(true);

			}
			characterSelected.Bind(OnSelectedCharacterFrameChanged).AddTo(_concreteRoleConnections);

			// Reselects the profile's stored character for the role; when none is stored, the
			// highlighted frame is left as it is.
			ICharacter character;
			if (role == Role.Maniac)
				character = Profile.Inst.value.Characters.SelectedManiac.value;
			else
				character = Profile.Inst.value.Characters.SelectedSurvivor.value;

			if (character != null)
				SelectCharacter(character.Id);
		}

		/// <summary>
		/// Only the current frame's Character cell is observed; a null frame just clears the old
		/// subscription.
		/// </summary>
		void OnSelectedCharacterFrameChanged(UICharacterSelection_CharacterFrame charFrame)
		{
			_selectedCharacterFrameConnections.Dispose();

			if (charFrame == null)
			{
				return;
			}

			charFrame.Character.Bind(OnCharacterChanged).AddTo(_selectedCharacterFrameConnections);
		}

		void OnCharacterChanged(ICharacter character)
		{
			_characterConnections.Dispose();

			// The item anchor selection is reset on every character change, including a change to
			// null.
			UICharacterSelection_ItemAnchor.SelectElement(null);
			
			// A null character (an empty frame) blanks the title and portrait without touching the
			// profile.
			if (character == null)
			{
				labelTitleText.text = string.Empty;
				sprCharacter.sprite2D = null;
				return;
			}

			// The profile stores the choice per role and also as the overall selected character.
			if (Role.Maniac == character.Role)
				Profile.Inst.value.SelectManiac(character);
			else
				Profile.Inst.value.SelectSurvivor(character);
			
			Profile.Inst.value.Characters.SelectCharacter(character);

			labelTitleText.text = colorGrayName + character.Config.name;
			MainResourcesCollection.GetCharacterImageHd(character.Id, sprCharacter);
		}

		#endregion

		#region StateMachine_SM
		/// <summary>
		/// Disposes the subscription groups so the cells stop calling into a destroyed panel.
		/// </summary>
		void OnDestroy()
		{
			_connections.Dispose();
			_concreteRoleConnections.Dispose();
			_selectedCharacterFrameConnections.Dispose();
			_characterConnections.Dispose();
		}

		public void InitScreen()
		{
			InitScreen(ChosenRole.value);
		}

		public void InitScreen(Role role)
		{
			Awake();
			ChosenRole.value = role;

			// Owned characters of this role come first, sorted by id; config entries of the same
			// role that are not owned fill the remaining frames in ascending id order. With 3
			// owned and 5 unowned in config, frames 0-2 show the owned ones, frames 3-6 show the
			// four lowest unowned ids, and the fifth is left out. With fewer entries, the trailing
			// frames get null.
			var characters = Profile.Inst.value.Characters.GetAllSortedById(c => c.Role == role);
			var configCharacters = new List<CharacterData>(Profile.Inst.value.Config.Characters.Values);
			configCharacters.RemoveAll(data => data.role != role || characters.FirstMatch(c => c.Id == data.id) != null);
			configCharacters.Sort((d1, d2) => d1.id - d2.id);
			Queue<CharacterData> configCharactersQueue = new Queue<CharacterData>(configCharacters);

			// Reads the stored selection's Id, so a selected character must exist for this role
			// when the screen opens.
			int currentCharacterId = role == Role.Maniac
				? Profile.Inst.value.Characters.SelectedManiac.value.Id
				: Profile.Inst.value.Characters.SelectedSurvivor.value.Id;

			for (int i = 0; i < framesCharacterCount; i++)
			{
				// Unowned config characters are fetched from the profile by id rather than taken
				// from the config list.
				var c = i < characters.Count ? characters[i] : configCharactersQueue.Count <= 0 ? null : Profile.Inst.value.Characters.Get(configCharactersQueue.Dequeue().id);
				listOfCharFrames[i].Init(i, c);
				if (c != null && currentCharacterId == c.Id)
				{
					characterSelected.value = listOfCharFrames[i];
				}
			}

			// SelectCharacter falls back to frame 0 if the stored id is not among the frames.
			if (role == Role.Maniac)
				SelectCharacter(Profile.Inst.value.Characters.SelectedManiac.value.Id);
			else
				SelectCharacter(Profile.Inst.value.Characters.SelectedSurvivor.value.Id);

			// Runs after the frames and selection are set, and also places the portrait and rating
			// widgets for the role.
			OnRoleChanged(ChosenRole.value);
			StateMachine.State = StateMachine.GameState.CharacterSelection;

			UICharacterSelection_CategorySwitcher.instance.PrepareButtons();

			PrepareInventoryFrame();

		}

		/// <summary>
		/// Выбираем перса по id.
		/// </summary>
		public void SelectCharacter(int characterId)
		{
			// Linear search by charId; when nothing matches, frame 0 is selected, so
			// characterSelected is always set as long as frames exist.
			for (var i = 0; i < listOfCharFrames.Count; i++)
			{
				if (listOfCharFrames[i].charId == characterId)
				{
					characterSelected.value = listOfCharFrames[i];
					return;
				}
			}
			characterSelected.value = listOfCharFrames[0];
		}
		#endregion


		/// <summary>
		/// Frame 0 is the scene template itself. Frames 1 to 6 are clones added under the same
		/// parent, placed one template width apart to the right, so with a width of 200, frame 3
		/// sits 600 units right of the template.
		/// </summary>
		void InitFramesElements()
		{
			listOfCharFrames.Clear();
			for (int i = 0; i < framesCharacterCount; i++)
			{
				UIWidget wgtInstance = wgtFrameSelection;
				if (i != 0)
				{
					wgtInstance = NGUITools.AddChild(wgtFrameSelection.transform.parent.gameObject, wgtFrameSelection.gameObject).GetComponent<UIWidget>();
					wgtInstance.transform.localPosition = wgtFrameSelection.transform.localPosition + Vector3.right * (i * wgtFrameSelection.width);
				}
				UICharacterSelection_CharacterFrame comp = wgtInstance.GetComponent<UICharacterSelection_CharacterFrame>();
				// Called directly so each frame, including fresh clones, is set up here rather
				// than waiting for Unity.
				comp.Awake();
				// The list is static while the frames belong to this instance, so it is cleared
				// above before this instance adds its own frames.
				listOfCharFrames.Add(comp);
			}
		}

		public static void BackButtonAction()
		{
			StateMachine.State = StateMachine.GameState.MainMenu;
		}



		void InitButtons()
		{
			btnBack.onClick.Add(new EventDelegate(() =>
			                                      {
				                                      AudioManager.Play("menu_click");
				                                      BackButtonAction();
			                                      }));
			// Commits the selected character for the current role to the profile before the lobby
			// opens.
			btnStartGame.onClick.Add(new EventDelegate(() =>
			                                           {
				                                           AudioManager.Play("menu_click");
				                                           var character = ChosenRole.value == Role.Maniac
					                                                           ? Profile.Inst.value.Characters.SelectedManiac.value
					                                                           : Profile.Inst.value.Characters.SelectedSurvivor.value;
				                                           Profile.Inst.value.Characters.SelectCharacter(character);
				                                           UILobby.instance.InitScreen();
			                                           }));




			// Admin buttons are optional and are wired only when assigned. All except inventory
			// clear act on the highlighted frame's charId.
			if (btnAdminLevelUp != null)
			{
				btnAdminLevelUp.onClick.Add(
					new EventDelegate(
						() =>
						{
							AudioManager.Play("menu_click");
							RestClient.Inst.CallAdminLevelUp(characterSelected.value.charId);
						}));
			}

			if (btnAdminCharReset != null)
			{
				btnAdminCharReset.onClick.Add(
					new EventDelegate(
						() =>
						{
							AudioManager.Play("menu_click");
							RestClient.Inst.CallAdminResetLevel(characterSelected.value.charId);
						}));
			}

			if (btnAdminInventoryClear != null)
			{
				btnAdminInventoryClear.onClick.Add(
					new EventDelegate(
						() =>
						{
							AudioManager.Play("menu_click");
							RestClient.Inst.CallAdminClearInventory();
						}));
			}

			if (btnAdminRankUp != null)
			{
				btnAdminRankUp.onClick.Add(
					new EventDelegate(
						() =>
						{
							AudioManager.Play("menu_click");
							RestClient.Inst.CallAdminRankUp(characterSelected.value.charId);
						}));
			}

			if (btnAdminRankDown != null)
			{
				btnAdminRankDown.onClick.Add(
					new EventDelegate(
						() =>
						{
							AudioManager.Play("menu_click");
							RestClient.Inst.CallAdminRankDown(characterSelected.value.charId);
						}));
			}

			if (btnAdminUpgradeSkill != null)
			{
				btnAdminUpgradeSkill.onClick.Add(
					new EventDelegate(
						() =>
						{
							AudioManager.Play("menu_click");
							RestClient.Inst.CallAdminUpgradeSkill(characterSelected.value.charId);
						}));
			}

			if (btnAdminResetSkill != null)
			{
				btnAdminResetSkill.onClick.Add(
					new EventDelegate(
						() =>
						{
							AudioManager.Play("menu_click");
							RestClient.Inst.CallAdminResetSkill(characterSelected.value.charId);
						}));
			}
		}

		/// <summary>
		/// Set once, so the inventory grid is built only on the first InitScreen.
		/// </summary>
		bool isItemsInited = false;
		/// <summary>
		/// Работа с папкой с инвентарем.
		/// </summary>
		public void PrepareInventoryFrame()
		{
			if (isItemsInited) return;
			isItemsInited = true;
			// Builds a 4-row by 5-column grid of 20 slots. Cell (0,0) is the template; other cells
			// are clones offset 147 units right per column and 144 down per row, numbered
			// row*5+column. For example, row 2, column 3 is slot 13, at 441 right and 288 down.
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 5; j++)
				{
					if (i + j > 0)
					{
						var element = NGUITools.AddChild(objItemFrameElement.transform.parent.gameObject, objItemFrameElement);
						element.transform.localPosition = objItemFrameElement.transform.localPosition +
						                                  Vector3.right * 147f * j +
						                                  Vector3.down * 144f * i;
						element.GetComponent<UICharacterSelection_InventoryElement>().InitByNum(i * 5 + j);
					}
				}
			}
			// The template itself is numbered last, as slot 0.
			objItemFrameElement.GetComponent<UICharacterSelection_InventoryElement>().InitByNum(0);
		}
	}
}
