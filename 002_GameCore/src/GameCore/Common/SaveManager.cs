/*
 * Stores per-player ints and strings in PlayerPrefs and prefixes every key with the current player
 * id, so several players on one device keep separate values. Setters save to disk immediately.
 * Getters return a fallback when the key is absent.
 */
using GameCore.Data;
using UnityEngine;
using GameCore.Common;

namespace GameCore.Common {
	public class SaveManager : MonoBehaviour {

		public static void SetSaveInt(string key, int value) {
			PlayerPrefs.SetInt(PlayerKey(key), value);
			PlayerPrefs.Save();

		}

		public static int GetSaveInt(string key, int def) {
			if (!PlayerPrefs.HasKey(PlayerKey(key))) return def;
			return PlayerPrefs.GetInt(PlayerKey(key));
		}

		public static void SetSaveString(string key, string value) {
			PlayerPrefs.SetString(PlayerKey(key), value);
			PlayerPrefs.Save();
		}

		public static string GetSaveString(string key) {
			// An absent key yields an empty string, so a stored empty string and a missing value
			// look the same.
			if (!PlayerPrefs.HasKey(PlayerKey(key))) return string.Empty;
			return PlayerPrefs.GetString(PlayerKey(key));

		}

		/// <summary>
		/// With player id 42 and the key "settings_tab", the stored key is "42_settings_tab".
		/// </summary>
		public static string PlayerKey(string key) {
			return string.Format("{0}_{1}", Player.id.ToString(), key);
		}


		public class Keys {
			public static string PlayerName = "Player_Name";
			public static string SoundsBundle = "sounds_loaded_version_";
			public static string MusicOnOffValue = "MusicOnOffValue";
			public static string SoundOnOffValue = "SoundOnOffValue";
			public static string HighPerformanceMod = "HighPerformanceMod";
			public static string SettingsTab = "settings_tab";
		}

		void Awake() {
			BaseInitialization();
		}

		/// <summary>
		/// Начальная инициализация
		/// </summary>
		public void BaseInitialization() {


		}
	}
}
