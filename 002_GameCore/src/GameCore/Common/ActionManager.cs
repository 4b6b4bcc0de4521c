using UnityEngine;

namespace GameCore.Common
{
	/// <summary>
	/// The actions a match hands to the level (LevelController.Output), and a behaviour that runs
	/// coroutines for plain classes. isReleaseVersion is set in the build that users run, which
	/// hides the admin tools.
	/// </summary>
	public class ActionManager : MonoBehaviour
	{
		public enum GameAction
		{
			Start,
			Update,
			End,
			Quit
		}

		private static ActionManager _instance;

		public bool isReleaseVersion = true;

		public static ActionManager Instance
		{
			get { return _instance ? _instance : (_instance = new GameObject("ActionManager").AddComponent<ActionManager>()); }
		}
	}
}
