/*
 * Sets the fill sprite's fill amount directly from a progress value.
 */
using UnityEngine;

namespace GameCore.UI.Map.Abilities
{
	public class UIItemResourceBar : MonoBehaviour
	{
		public UI2DSprite fill;
        public UI2DSprite back;
		
		public void SetProgress(float value)
		{
			fill.fillAmount = value;			
		}
	}
}
