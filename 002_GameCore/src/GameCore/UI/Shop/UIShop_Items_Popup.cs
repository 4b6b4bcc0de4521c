/*
 * Shows the detail popup for one shop item and lets the player step through the items of the tab
 * that opened it. Init swaps the open tab for the popup, takes that tab's id list from
 * UIShop_Items, fills the labels and images, and binds the buy button to the item. The arrow
 * buttons wired in Awake call GetNextItem. It picks the neighbouring id, finds its ShopItem in the
 * same tab's list and calls Init again.
 */
using System.Collections.Generic;
using GameCore.Common.AudioSystem;
using GameCore.Data;
using GameCore.Common.Game.Items;
using GameCore.Data.Shop;
using Galvaro.Tools;
using UnityEngine;
using GameCore.Tools;


namespace GameCore.UI.Shop
{
	public class UIShop_Items_Popup : MonoBehaviour 
	{
			public enum Dir
			{
					NextItem,
					PreviousItem
			}

			private static UIShop_Items_Popup instPopup;
			
			public static UIShop_Items_Popup inst
			{
				get
				{
					if(instPopup == null)
					{
						instPopup = UIShop.instance.GetComponent<UIShop_Items_Popup>();
					}
					return instPopup;
				}
			}
			
			[Header("==Кнопки==", order = 1)]
				public GalvaroSimpleButton leftItemBnt;
				public GalvaroSimpleButton rigthItemBnt;
				public GalvaroSimpleButton clousePopupBnt;
				public GalvaroSimpleButton buyBnt;
			[Header("==Поля для заполнения==", order = 1)]
				public UILabel labelTitle;
				public UILabel labelDescription;
				public UILabel labelCount;
				public UILabel lablePrice;
				public UILabel lableReloadDescription;
			[Header("==Изображения==", order = 1)]
				public UI2DSprite IconItem;
				public UI2DSprite IconItemBG;
			[Header("==Ссылка на попап==", order = 1)]
				public GameObject popup;


			public  List<int> listId;
			private int currentItemId;

			public void Awake()
			{
					// Closing shows again the tab that was hidden when the popup opened.
					clousePopupBnt.onClick.Add(new EventDelegate(delegate ()
					{
							popup.SetActiveFast(false);
							UIShop.instance.lastStateShop.SetActive(true);
							AudioManager.Play("menu_click");
					}));

					leftItemBnt.onClick.Add(new EventDelegate(delegate ()
					{						
							GetNextItem(Dir.PreviousItem);
							AudioManager.Play("menu_click");                        
					}));

					rigthItemBnt.onClick.Add(new EventDelegate(delegate ()
					{ 
							GetNextItem(Dir.NextItem);
							AudioManager.Play("menu_click");
					}));
			}

			public void Init (ShopItem data)
			{
					//показываем попап
					if (!popup.activeSelf) 
					{
						// This runs only when the popup is first opened; when stepping between
						// items it is already open, so lastStateShop still points at the hidden
						// tab for the checks below.
						UIShop.instance.lastStateShop.SetActive(false);
						popup.SetActiveFast(true);
					}
					//Проверяем, какая вкладка открыта, и берём её список в listId
					if(UIShop.instance.lastStateShop == UIShop.instance.objFrameItemsManiac)
					{
						// The list follows whichever tab object was last open; if it is neither
						// tab, listId keeps its previous value.
						listId = UIShop_Items.inst.GetItemListId(Role.Maniac);
					}
					else if(UIShop.instance.lastStateShop == UIShop.instance.objFrameItemsSurvivor)
					{
						listId = UIShop_Items.inst.GetItemListId(Role.Survivor);
					}

					Reward itemReward = data.rewards.FirstMatch(null);
					ItemData itemData = Profile.Inst.value.Config.Items[itemReward.customId];


					labelTitle.text = itemData.title;
					labelDescription.text = itemData.description;

					labelCount.text = itemReward.amount + " шт";
					lablePrice.text = data.price.ToString();

					lableReloadDescription.text = "[B7B7B7FF]Время перезарядки [FFFFFFFF][b]" + itemData.cooldown + "[/b][B7B7B7FF] сек ";
					IconItem.sprite2D = ResourceCollection.MainResourcesCollection.GetItem_Icon(itemData);

					IconItemBG.sprite2D = ResourceCollection.MainResourcesCollection.GetShopItem_BackGround(itemData.level, itemData.role);
					
					// Clearing first keeps the button bound to the item now shown, not to items
					// viewed earlier.
					buyBnt.onClick.Clear ();
					buyBnt.onClick.Add(new EventDelegate(delegate ()
					{ 
						// The fixed offset plus the summed ancestor positions place the reward
						// animation beside the count label.
						UIShop_Items.inst.DialogAccept(data, new Vector3(35,0) + labelCount.transform.localPosition + labelCount.transform.parent.localPosition + labelCount.transform.parent.parent.localPosition + labelCount.transform.parent.parent.parent.localPosition);
					}));
					currentItemId = data.id;
			}

			public void GetNextItem(Dir dir)
			{
					int nextItemId;
					switch(dir)
					{
							case Dir.NextItem:
							// Next wraps to the first id when the current id is at or past the
							// last one; with listId [4, 7, 9], 9 goes to 4 and 7 goes to 9.
							nextItemId = listId[listId.Count - 1] <= currentItemId ? listId[0] : listId[listId.FindIndex(id => id == currentItemId) + 1];
							break;
							case Dir.PreviousItem:
							// Previous wraps from the first id to the last; with [4, 7, 9], 4 goes
							// to 9 and 9 goes to 7.
							nextItemId = listId[0] == currentItemId ? listId[listId.Count - 1] : listId[listId.FindIndex(id => id == currentItemId) - 1];
							break;
							default :
							nextItemId = currentItemId;
							break;
					}
					ShopItem newItem = UIShop.instance.lastStateShop == UIShop.instance.objFrameItemsManiac ?
															UIShop_Items.inst.currentListManiac.Find (item => item.id == nextItemId) :
															UIShop_Items.inst.currentListSurvivor.Find (item => item.id == nextItemId);
					inst.Init (newItem);
			}
    }
}
