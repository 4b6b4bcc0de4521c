/*
 * One tile in an item shop tab: Set fills it from the config item named by the shop item's first
 * reward, OnClick opens the detail popup for it and OnBuy buys it directly.
 */
using UnityEngine;
using GameCore.Common.AudioSystem;
using GameCore.Common.Game.Items;
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.UI.Shop
{
	public class UIShop_ItemsItem : MonoBehaviour 
	{
			public UILabel titleLabel;
			public UILabel descriptionLabel;
			public UILabel priceLabel;
			public UI2DSprite art;
			public UI2DSprite glow;
			private ShopItem myData;

			public void Set(ShopItem data)
			{
				// A null item hides the tile and leaves myData as it was.
				gameObject.SetActive(data != null);
	            if (data == null) return;

	            myData = data;
						
				Reward itemReward = data.rewards.FirstMatch(null);
				ItemData itemData = Profile.Inst.value.Config.Items[itemReward.customId];

				titleLabel.text = itemData.title;
				descriptionLabel.text = itemData.description;
				art.sprite2D = ResourceCollection.MainResourcesCollection.GetItem_Icon(itemData);
				glow.sprite2D = ResourceCollection.MainResourcesCollection.GetShopItem_BackGround(itemData.level, itemData.role);
				priceLabel.text = string.Empty + data.price;
			}

			public void OnClick()
			{
	            UIShop_Items_Popup.inst.Init(myData);
				AudioManager.Play("menu_click");
			}
			
			public void OnBuy()
			{
				// Adding the local positions of the price label and three of its ancestors places
				// the reward animation at the price, in the space of the fourth ancestor.
				UIShop_Items.inst.DialogAccept(myData, priceLabel.transform.localPosition + priceLabel.transform.parent.localPosition + priceLabel.transform.parent.parent.localPosition + priceLabel.transform.parent.parent.parent.localPosition);
			}
	}
}
