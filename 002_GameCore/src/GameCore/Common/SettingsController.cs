/*
 * Exposes device-wide settings stored directly in PlayerPrefs under fixed keys with no player
 * prefix. It is reached through a singleton found among the children of the root "/StateMachine"
 * object on first access.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.Enums;

namespace GameCore.Common {
	public class SettingsController : MonoBehaviour
	{
		

		private static SettingsController instanceValue;

		public static SettingsController instance
		{
			get
			{
				if (instanceValue == null)
				{
					instanceValue = GameObject.Find("/StateMachine").GetComponentInChildren<SettingsController>();
				}

				return instanceValue;
			}
		}



		public ControlType controlType {
			get {
				// A stored 1 means Joystick and any other value means Touch; with no saved value,
				// the default of 1 gives Joystick.
				int val = PlayerPrefs.GetInt("ControlType_Joystick", 1);
				if (val == 1)
					return ControlType.Joystick;
					else return ControlType.Touch;
			}
			set {
				int val = 0;
				if (value == ControlType.Joystick)
					val = 1;
				PlayerPrefs.SetInt("ControlType_Joystick", val);
			}
		}

		public bool isOffline {
			get {
				return PlayerPrefs.GetInt("isOffline", 0) == 1;
			}
			set {
				PlayerPrefs.SetInt("isOffline", value ? 1 : 0);
				}
		}

		public bool showAstralBody {
			get {
				// Reads true only when the flag is stored as 1 and the build is not marked as a
				// release version.
				return PlayerPrefs.GetInt("showAstralBody", 0) == 1 && !ActionManager.Instance.isReleaseVersion;
			}
			set {
				PlayerPrefs.SetInt("showAstralBody", value ? 1 : 0);
			}
		}


		}
	}
