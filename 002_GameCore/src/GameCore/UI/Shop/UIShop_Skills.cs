/*
 * Fills the skill shop once, in Awake, with one tile per skill-point shop item, passing each tile
 * a running index for layout. Init just resets the scroll view to its start.
 */
using GameCore.Common.Game.Items;
using GameCore.Data;
using GameCore.Data.Shop;
using GameCore.Tools;
using UnityEngine;
using UnityEngine.Serialization;

namespace GameCore.UI.Shop
{
	public class UIShop_Skills : MonoBehaviour 
	{
		private static UIShop_Skills instValue;

		public static UIShop_Skills inst
		{
			get
			{
				if (instValue == null)
				{
					instValue = UIShop.instance.GetComponent<UIShop_Skills>();
				}
				return instValue;
			}
		}

		public GameObject objSkillPrefab;
		public GameObject scrollAnchor;
		public Vector3[] positionsOfIconImages = new Vector3[8];
		public void Init()
		{
			scrollAnchor.GetComponent<UIScrollView>().ResetPosition();
		}

		private void Awake()
		{
			var index = 0;
			var itemsList = ShopController.GetShopItems(RewardType.SkillPoint);
			foreach (var item in itemsList)
			{
				NGUITools.AddChild(scrollAnchor, objSkillPrefab).GetComponent<UIShop_SkillsItem>().Init(index++, item);
			}
			// The template is hidden after cloning so it does not show as an extra tile.
			objSkillPrefab.SetActiveSafe(false);
		}
	}
}
