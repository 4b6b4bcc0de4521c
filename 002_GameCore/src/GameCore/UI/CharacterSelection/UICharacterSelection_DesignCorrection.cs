/*
 * Shrinks the start button and bottom line on screens narrower than 1.766:1, recomputing the scale
 * every frame.
 */
using GameCore.Common.AudioSystem;
using GameCore.Data;
using UnityEngine;

namespace GameCore.UI.CharacterSelection
{
	public class UICharacterSelection_DesignCorrection : MonoBehaviour
	{
		const float minProportion = 1.766f;
		const float customProportion = 1f;
		const float customScale = 0.56f;

		public UIWidget wgtBottomLine;
		public UIWidget wgtStart;

		private void Update()
		{
			float screenProportion = Screen.width / ((float)Screen.height);
			if (screenProportion >= minProportion)
			{
				wgtStart.transform.localScale = wgtBottomLine.transform.localScale = Vector3.one;
			}
			else
			{
				// Linear in the aspect ratio: 1 at 1.766 and 0.56 at 1:1. A 1.6 screen gives 1 -
				// 0.44*0.166/0.766 ≈ 0.905.
				float scale = 1f - ((1f - customScale) * (minProportion - screenProportion)) / (minProportion - customProportion);
				wgtStart.transform.localScale = wgtBottomLine.transform.localScale = Vector3.one * scale;
			}
		}
	}
}
