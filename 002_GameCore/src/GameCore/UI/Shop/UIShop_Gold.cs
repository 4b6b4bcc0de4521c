/*
 * Keeps the static list of gold products and the on-screen tiles that offer them, and reacts when
 * a purchase of one succeeds. Init builds or reuses one UIShop_GoldElement per entry in
 * listOfProducts, lays them out in a grid, and then passes their ids to the IAP module's
 * RequestProductData. PurchaseSuccess looks up the bought id in the same list, adds the product's
 * bonus to its gold count and tells the player. It prefers a tooltip over the matching tile's buy
 * button and falls back to a standard dialog. ReInit lets other code rebuild the tiles after
 * listOfProducts changes, as long as the shop is on screen.
 */
using System;
using System.Collections.Generic;
using GameCore.Common.AudioSystem;
using GameCore.UI.Common;
using MiniJSON;
using UnityEngine;
using Prime31;
using GameCore.Data;
using GameCore.Data.ProfileModel;

namespace GameCore.UI.Shop
{
	public class UIShop_Gold : MonoBehaviour 
	{
		private static UIShop_Gold instValue;
		/// <summary>
		/// Found lazily on the UIShop instance and cached, so UIShop.instance must exist before the
		/// first access.
		/// </summary>
		public static UIShop_Gold inst
		{
			get
			{
				if(instValue == null)
				{
					instValue = UIShop.instance.GetComponent<UIShop_Gold>();
				}
				return instValue;
			}
		}
		public GameObject GoldParent;
		public GameObject GoldElevemntPrefab;
		public UIShop_GoldElement[] elements;
		public Sprite[] ShopIcon;

		[SerializeField] private GameObject loadingIndicator;

		public class ProductDataShop
		{
			public string id;
			public string price;
			public string goldCount;
			public string bonus;

			#region constructors
			public ProductDataShop(JSONObject response)
			{
				id = response.GetString("id");
				// The display price joins the response's price and currency fields with a space.
				price = response.GetString("price") + " " + response.GetString("currency");
				goldCount = response.GetString("gold");
				bonus = response.GetString("bonus");
			}

			public ProductDataShop(GoldProduct data)
			{
				id = data.Id;
				price = data.Price.ToString();
				goldCount = data.Gold.ToString();
				bonus = data.Bonus.ToString();
			}
			#endregion constructors
		}

		public static List<ProductDataShop> listOfProducts = new List<ProductDataShop>();

		public static void PurchaseSuccess(string product_id)
		{
			UILogList.Log("Покупка соврешена = " + product_id, UILogList.Tag.Purchase, true);
			foreach (var item in listOfProducts)
			{
				// Only the first product with this id is handled, because the loop breaks after
				// it; an id not in the list does nothing.
				if(string.Compare(item.id, product_id) == 0)
				{
					int gold = 0;
					int bonus = 0;
					// A field that fails to parse counts as 0; for gold "1000" and bonus "200" the
					// player is told 1200.
					int.TryParse(item.bonus, out bonus);
					int.TryParse(item.goldCount, out gold);
					gold += bonus;
					UILogList.Log("### ADD GOLD = " + item.goldCount + " = "+ gold, UILogList.Tag.Purchase, true);

					AudioManager.Play("reward_click");
					bool needShow = false;
					if(inst.elements != null)
					{
						for (int i = 0; i < inst.elements.Length; i++)
						{
							if(inst.elements[i] != null && inst.elements[i].currentData != null && inst.elements[i].currentData.id == product_id)
							{
								// The tooltip is used only when the matching tile's buy button is
								// visible; otherwise needShow stays false and the dialog below is
								// shown.
								if(inst.elements[i].btnBuy != null && inst.elements[i].btnBuy.gameObject.activeInHierarchy)
								{
									UILogList.Log("### ADD GOLD SHOW TOOLTIP ###", UILogList.Tag.Purchase, true);
									needShow = true;
									TooltipManager.instance.SetSpeachText(inst.elements[i].btnBuy.gameObject, "Покупка совершена успешно.\nВам начислено "+ gold + " золота", 2f, TooltipManager.BubbleDir.Up_HorizontalAuto, Vector3.up * 20f);
								}
								break;
							}
						}
					}

					if(!needShow)
					{
						UILogList.Log("### ADD GOLD SHOW STANDART DIALOG ###", UILogList.Tag.Purchase, true);
						UIDialogs_Standart.inst.InitDialog("Покупка совершена успешно", "Вам начислено " +  gold + " золота");
					}
					UILogList.Log("### ADD GOLD = SAVED", UILogList.Tag.Purchase, true);
					break;
				}
			}
		}

		public static void ReInit()
		{
			if(inst.gameObject.activeInHierarchy)
			{
				inst.Init();
			}
		}

		public void Init()
		{
			// Elements are kept between calls, so a repeated Init reuses existing tiles instead of
			// adding new children.
			if(elements.Length == 0) elements = new UIShop_GoldElement[listOfProducts.Count]; 
			var resultArray = new List<string>();
			// Resetting the shared grid cursor makes the SetNextPos calls below start again at the
			// first cell.
			UIShop_GoldElement.ResetPos();
			for (int i = 0; i < listOfProducts.Count; i++)
			{
				if (i < listOfProducts.Count)
				{
					UIShop_GoldElement itemRoot;
					if(elements[i] == null) 
					{
						GameObject goldElementRoot = NGUITools.AddChild(GoldParent, GoldElevemntPrefab);
						itemRoot = goldElementRoot.GetComponent<UIShop_GoldElement>();
						elements[i] = itemRoot;
					}
					else
					{
						itemRoot = elements[i];
					}
					// Icons are picked by position, so ShopIcon needs at least as many sprites as
					// there are products.
					itemRoot.goldIcon.sprite2D = ShopIcon[i];

					// The second product gets the red header and the sixth gets the blue one; all
					// others get none.
					if(i == 1)
					{
						itemRoot.Init(listOfProducts[i], UIShop_GoldElement.ActionLabel.RedLabel);
					}
					else if(i == 5)
					{
						itemRoot.Init(listOfProducts[i], UIShop_GoldElement.ActionLabel.BlueLabel);
					}
					else
					{
						itemRoot.Init(listOfProducts[i]);
					}
					
                    itemRoot.gameObject.SetActive(true);
					itemRoot.SetNextPos();
					resultArray.Add(listOfProducts[i].id);
				}
			}

			// The loading indicator stays visible while no products have arrived.
			ReactiveUI.SetActiveSafe(loadingIndicator, listOfProducts.Count == 0);
			UILogList.Log("======================= NEW SHOP DATA = Init = " + resultArray.Count + " => RequestProductData", UILogList.Tag.Purchase, true);
			IAPModule_v02.RequestProductData(resultArray.ToArray());
		}
	}
}
