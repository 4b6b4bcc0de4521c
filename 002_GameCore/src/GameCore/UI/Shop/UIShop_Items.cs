/*
 * Builds the item shop's survivor and maniac tabs and runs the shared purchase dialog and reward
 * animation. InitShopItems fills each tab once by cloning a template tile per item and recording
 * each ShopItem in currentListSurvivor or currentListManiac. Those lists feed GetItemListId and
 * the popup's browsing. ShowDialog fills a confirmation panel. DialogAccept checks and performs
 * the purchase through ShopController, then plays a floating "+amount" label taken from a pool.
 */
using System.Collections.Generic;
using GameCore.Common.AudioSystem;
using GameCore.Common.Game.Items;
using GameCore.Data;
using GameCore.Data.Shop;
using GameCore.Tools;
using Galvaro.Tools;
using UnityEngine;
using JetBrains.Annotations;


namespace GameCore.UI.Shop
{
	public class UIShop_Items : MonoBehaviour 
	{
		private static UIShop_Items instValue;
		public static UIShop_Items inst
		{
			get
			{
				if(instValue == null)
				{
					instValue = UIShop.instance.GetComponent<UIShop_Items>();
				}
				return instValue;
			}
		}
		public GameObject prefabSurvivor;
		public GameObject prefabManiac; 
		public GameObject listContainerSurvivor;
		public GameObject listContainerManiac;

		/// <summary>
		/// Kept in the order the tiles were created, which is the order the popup steps through.
		/// </summary>
		[HideInInspector] public List<ShopItem> currentListSurvivor = new List<ShopItem>();
		[HideInInspector] public List<ShopItem> currentListManiac = new List<ShopItem>();

		private List<UIShop_ItemsItem> itemsListSurvivor = new List<UIShop_ItemsItem>();
		private List<UIShop_ItemsItem> itemsListManiac = new List<UIShop_ItemsItem>();

		public List<int> GetItemListId(Role role)
		{
			var resultList = new List<int>();

			// Every role other than Maniac maps to the survivor list.
			List<ShopItem> equipment = (role != Role.Maniac) ? inst.currentListSurvivor : inst.currentListManiac;
			foreach (var item in equipment)
			{
			  	resultList.Add(item.id);
			}
			return resultList; 
		}

		public GameObject panelDialog;
		public UILabel dialogTitle;
		public UILabel dialogPriceLabel;
		public UI2DSprite dialogItemArt;
		[SerializeField] private SimpleObjectPool numericAnimation;

		public void ShowDialog(ShopItem data, int price)
		{
			// The item shown comes from the shop item's first reward, whose customId keys the
			// config item table.
			Reward itemReward = data.rewards.FirstMatch(null);
			ItemData itemData = Profile.Inst.value.Config.Items[itemReward.customId];

			dialogTitle.text = itemData.title;
			dialogItemArt.sprite2D = ResourceCollection.MainResourcesCollection.GetItem_Icon(itemData, true);
			dialogPriceLabel.text = price.ToString();
            panelDialog.SetActiveSafe(true);
        }

		public void DialogAccept(ShopItem data, Vector3 localPositionNumeric)
		{
			Reward itemReward = data.rewards.FirstMatch(null);
			var itemData =  Profile.Inst.value.Config.Items[itemReward.customId];

			AudioManager.Play("menu_click");
			// If the check fails, nothing happens beyond the click sound and the panel stays open.
			if (ShopController.VerifyBuyItem(data)) 
			{
				AudioManager.Play("reward_click");
				ShopController.BuyItem(data);
                panelDialog.SetActiveSafe(false);
                GameObject numeric = numericAnimation.GetObject();
				numeric.GetComponent<UILabel>().text = "+" + itemReward.amount;
				numeric.transform.localPosition = localPositionNumeric;
				numeric.transform.Find("Star").GetComponent<UI2DSprite>().sprite2D = ResourceCollection.MainResourcesCollection.GetItem_Icon(itemData.id, itemData.role);
				TweenPosition tween = numeric.GetComponent<TweenPosition>();
				if(tween != null)
				{
                    // The label rises from an offset of the given point; for (100, 0, 0) it tweens
                    // from (60, 50, 0) to (60, 300, 0).
                    tween.from = numeric.transform.localPosition + Vector3.up*50 + Vector3.right*-40;
                    tween.to = tween.from + Vector3.up*250;
                    // Pooled labels keep their tween between uses, so the hide handler is attached
                    // only the first time to avoid stacking copies.
                    if (tween.onFinished.Count == 0)
                        tween.onFinished.Add(new EventDelegate(delegate ()
                        {
                            numeric.SetActiveSafe(false);
                        }));

                    GalvaroTweensAnimator.PlayFormStart(tween);
				}

				TweenAlpha tweenAlpha = numeric.GetComponent<TweenAlpha>();
				if(tweenAlpha != null)
				{
                    GalvaroTweensAnimator.PlayFormStart(tweenAlpha);
                }
			}
		}
		
		public void DialogDecline()
		{
            panelDialog.SetActiveSafe(false);
        }

		public void InitShopItems()
		{
			// The flag stops a second call from cloning another set of tiles into the containers.
			if (isAwake) return;
			
			SetSurvivorItemList();
			SetManiacItemList();

			isAwake = true;
		}
		bool isAwake;

		public void SetSurvivorItemList()
		{
			List<ShopItem> itemsList = ShopController.GetShopItems(RewardType.Item);
			// The number of survivor tiles is the number of survivor items in the config, not the
			// size of the shop list.
			int count = 0;
		  foreach (var item in GameCore.Data.Config.Inst.Items.Values)
		  {
			  if(item.role == Role.Survivor)
				{
				  count++;
				}
		  }

			int index = 0;
			for (int i = 0; i < count; i++) 
		  {	  
				GameObject itemRoot = NGUITools.AddChild(listContainerSurvivor, prefabSurvivor);
				// Tiles fill two rows per column: index 3 is column 1, row 1, offset (390, -450)
				// from the template.
				itemRoot.transform.localPosition = prefabSurvivor.transform.localPosition + new Vector3((390) *(i/2), -450*(i%2), 0);
				UIShop_ItemsItem item = itemRoot.GetComponent<UIShop_ItemsItem>();
				item.Set(itemsList[index]);
			    currentListSurvivor.Add(itemsList[index]);
			    itemsListSurvivor.Add(item);
			    index++;
		  }
			// The template is hidden after cloning so it does not show as an extra tile.
			prefabSurvivor.SetActiveSafe(false);
		}

		public void SetManiacItemList()
		{
			List<ShopItem> itemsList = ShopController.GetShopItems(RewardType.Item);
			int count = 0;
		  foreach (var item in GameCore.Data.Config.Inst.Items.Values)
		  {
				if(item.role == Role.Maniac)
				{
					count++;
				}
		  }
			// Maniac tiles take the last count entries of the shop list and survivor tiles take
			// the first, so the list needs survivor items first and maniac items last.
			int index = itemsList.Count - count;
			for (int i = 0; i < count; i++) 
		  {
				GameObject itemRoot = NGUITools.AddChild(listContainerManiac, prefabManiac);
				itemRoot.transform.localPosition = prefabManiac.transform.localPosition + new Vector3((390) *(i/2), -450*(i%2), 0);
				UIShop_ItemsItem item = itemRoot.GetComponent<UIShop_ItemsItem>();
				item.Set(itemsList[index]);
			    currentListManiac.Add(itemsList[index]);
			    itemsListManiac.Add(item);
			    index++;
		  }
			prefabManiac.SetActiveSafe(false);
		}
	}
}
