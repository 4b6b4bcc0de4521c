/*
 * An emotion button that needs two clicks. The first click only arms it. The second sends
 * emotionId through the local player's relay, opens the emotion controller, blocks its button and
 * disarms.
 */
using GameCore.Common.Game.Controller;
using UnityEngine;

namespace GameCore.UI.Map
{
	public class Emotion : MonoBehaviour
	{
		public int emotionId;

		public Sprite sprite;
		public string str;
		public Color color;
		[HideInInspector]
		public TweenScale _TS;
		bool firstHit;

		public void OnClick()
		{
			if (firstHit)
			{
				MoveController move = LevelController.instance.characterController.gameObject.GetComponent<MoveController>();
				move.playerObject.PlayerRelay.AddEmotionInput(emotionId);
				EmotionController.Inst.OpenEmotion();
				EmotionController.Inst.BlockBnt();
			}
			// Toggled on every click, so odd clicks arm the button and even clicks send the
			// emotion.
			firstHit = !firstHit;
		}

		public void Awake()
		{
			_TS = GetComponent<TweenScale>();
		}
	}
}
