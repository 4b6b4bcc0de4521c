using System;
using System.Collections.Generic;
using GameCore.Common.Game;
using GameCore.Data;
using GameCore.Multiplayer;
using GameCore.Net.Rest;
using GameCore.UI;
using GameCore.UI.CharacterSelection;
using GameCore.UI.Common;
using GameCore.UI.Lobby;
using GameCore.UI.MainMenu;
using GameCore.UI.Map;
using GameCore.UI.Shop;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameCore.Common
{
	/// <summary>
	/// The client's start, on the boot scene's /StateMachine: it registers the screens under /UI Root,
	/// loads the profile and signs in with the game's server, and shows the main menu once the
	/// profile is synced. State switches the screens for each GameState; InitGame and DestroyGame
	/// bring a match's scene up and down.
	/// </summary>
	public class StateMachine : MonoBehaviour
	{
		public enum GameState
		{
			MainMenu,
			CharacterSelection,
			CharacterPreview,
			Settings,
			Shop,
			Lobby,
			Connecting,
			Game,
			Reward
		}

		private static readonly Dictionary<GameState, Type> _screens = new Dictionary<GameState, Type>
		{
			{GameState.MainMenu, typeof(UIMainMenu)},
			{GameState.CharacterSelection, typeof(UICharacterSelection)},
			{GameState.CharacterPreview, typeof(UICharacterSelection)},
			{GameState.Settings, typeof(UISettings)},
			{GameState.Shop, typeof(UIShop)},
			{GameState.Lobby, typeof(UILobby)},
			{GameState.Connecting, typeof(UIConnectionMessage)},
			{GameState.Game, typeof(UIMap)},
			{GameState.Reward, typeof(UICharacterSelection)}
		};

		private static GameState _state;
		private GameObject _gameScene;

		public static StateMachine Instance { get; private set; }
		public static PanelPool PanelPool { get; private set; }
		public static int currentMap;

		public event Action onQuit;
		public event Action onPause;

		public static GameState State
		{
			get { return _state; }
			set
			{
				// The shop's back button returns to the screen that the shop was opened from.
				if (value == GameState.Shop && _state != GameState.Shop)
					UIShop.lastState = _state;
				_state = value;
				PanelPool.Activate(_screens[value]);
			}
		}

		private void Awake()
		{
			Instance = this;
			PanelPool = gameObject.AddComponent<PanelPool>();
			PanelPool.RegisterAll(GameObject.Find("/UI Root"));
			PanelPool.DeactivateAll();
			Profile.Startup();
			Profile.Inst.Bind(profile =>
			{
				if (profile != null) State = GameState.MainMenu;
			});
			RestClient.Inst.CallAuthStart();
		}

		/// <summary>
		/// Opens the match's scene (its map's loading screen until the level starts) and tells the
		/// server the player is ready for it.
		/// </summary>
		public void InitGame()
		{
			var map = (Map) currentMap;
			SceneManager.LoadScene(map.ToString());
			_gameScene = LevelScene.Load(map);
			_gameScene.AddComponent<GameSceneInitializator>();
			UILoadingScreen.instance.Prepare(Config.Inst.Maps[currentMap]);
			UILoadingScreen.instance.Show();
			LevelController.instance.PreInit();
			MultiplayerCarrier.instance.PlayerReady();
		}

		public void DestroyGame()
		{
			Destroy(_gameScene);
			_gameScene = null;
		}

		public void ActivatePopup(Type popup)
		{
			PanelPool.SetActivePopup(popup.FullName);
		}

		private void OnApplicationPause(bool paused)
		{
			if (paused && onPause != null) onPause();
		}

		private void OnApplicationQuit()
		{
			if (onQuit != null) onQuit();
		}
	}
}
