/*
 * Drives one gold product tile: Init stores the product, fills the gold amount and price labels,
 * sets the header colour and wires the buy button. Positions are shared across all tiles through
 * two static counters. ResetPos must therefore be called before each pass of SetNextPos calls,
 * which places tiles three per row.
 */
using System;
using UnityEngine;
using GameCore.Common;
using GameCore.Common.AudioSystem;
using GameCore.Data;
using GameCore.Net.Rest;
using GameCore.Tools;
using GameCore.UI.Common;
using Galvaro.Tools;

namespace GameCore.UI.Shop
{
	public class UIShop_GoldElement : MonoBehaviour
	{
		#region constant
		private const int stepPosX = 565;
		private const int stepPosY = -465;

		private const int FirstPosX = -505;
		private const int FirstPosY = 187;
		#endregion constant

		#region variables

		public UI2DSprite goldIcon;
		public UILabel priceLabel;
		public UILabel titleLabel;
		public GameObject priceNotLoaded;
		public GameObject RedHeader;
		public GameObject BlueHeader;
		public GalvaroSimpleButton btnBuy;

		/// <summary>
		/// Read by UIShop_Gold.PurchaseSuccess to find the tile for a bought product.
		/// </summary>
		[NonSerialized] public UIShop_Gold.ProductDataShop currentData;
		private static int goldElementX;
		private static int goldElementY;
		#endregion variables

		public enum ActionLabel
		{
			BlueLabel,
			RedLabel,
			None
		}

		private ActionLabel _actionLabel = ActionLabel.None;

		#region methods
		public static void ResetPos()
		{
			goldElementY = 0;
			goldElementX = 0;
		}

		/// <summary>
		/// Places the tile at the cursor and then advances it. The third call of a pass lands at
		/// (-505 + 2*565, 187) = (625, 187), after which the cursor wraps. The fourth tile goes to
		/// (-505, 187 - 465) = (-505, -278).
		/// </summary>
		public void SetNextPos()
		{
			transform.localPosition = new Vector3(FirstPosX + stepPosX * goldElementX, FirstPosY + stepPosY * goldElementY);
			goldElementX++;
			if(goldElementX == 3)
			{
				goldElementX = 0;
				goldElementY++;
			}
		}

		public void Init(UIShop_Gold.ProductDataShop data, ActionLabel actionLabel = ActionLabel.None)
        {
	       if (data == null)
	       {
	           gameObject.SetActiveSafe(false);
               return;
	       }
	       currentData = data;
	       gameObject.SetActiveSafe(true);
	       priceLabel.text = String.Empty;
	       titleLabel.text = String.Empty;

	       int j = 0;
	       // Builds the gold count from the right and puts one apostrophe before the last three
	       // digits, so "12500" becomes "12'500"; three digits or fewer are copied unchanged.
	       for (int i = data.goldCount.Length - 1; i >= 0; i--)
	       {
		       if(j == 3)
		       {
			       titleLabel.text = "'" + titleLabel.text;
		       }
		       titleLabel.text = data.goldCount[i] + titleLabel.text;
		       ++j;
	       }

	       // Clearing first stops a reused tile from also firing the handler for the product it
	       // showed before.
	       btnBuy.onClick.Clear();
	       btnBuy.onClick.Add(new EventDelegate(delegate ()
	       {
		       // Outside release builds the purchase is sent as a Google payment request through
		       // the REST client. Release builds pass it to the IAP module and call
		       // UIShop.SwitchBlock(true).
		       if (!ActionManager.Instance.isReleaseVersion)
		       {
			       RestClient rest = RestClient.Inst;
			       Payment request = new Payment { Market = Payment.Types.Market.Google, ProductId = data.id };
			       rest.CallPaymentProcess(request);

		       }
		       else
		       {
			       UILogList.Log("BUY = " + data.id, UILogList.Tag.Purchase, true);
			       AudioManager.Play("menu_click");
			       Prime31.IAPModule_v02.PurchaseProduct(data.id);
			       UIShop.SwitchBlock(true);
		       }
	       }));

	       UpdatePriceLabel();
	       Label = actionLabel;
        }

		public ActionLabel Label
		{
			set
			{
				switch (value)
				{
						case ActionLabel.BlueLabel:
						case ActionLabel.RedLabel:
							// A coloured label shows its own header and hides the other one.
							RedHeader.SetActiveSafe(value == ActionLabel.RedLabel);
							BlueHeader.SetActive(value == ActionLabel.BlueLabel);
						break;

						case ActionLabel.None:
							BlueHeader.SetActiveSafe(false);
							RedHeader.SetActiveSafe(false);
						break;
				}
			}
		}

		private void UpdatePriceLabel()
		{
			if (currentData == null) return;
			
			var productMonitorData = PurchaseDataCollector.GetData(currentData.id);
			
			// The store price is shown when the collector has data for this id, a currency code is
			// set and the price is non-zero; otherwise the not-loaded marker shows instead.
			if(productMonitorData == null || String.IsNullOrEmpty(PurchaseDataCollector.ProductData.currency_code) || productMonitorData.price == 0)
			{
				priceLabel.text = String.Empty;
				priceNotLoaded.SetActive(true);
			}
			else
			{
				Log.Write("UIShopGold_Item: set with monitor data, price = {0}, id = {1}, str = {2}", currentData.price, currentData.id, productMonitorData.price_string);
				// Appends to the label that Init has just emptied.
				priceLabel.text += productMonitorData.price_string;
				priceNotLoaded.SetActive(false);
			}
		}

		#endregion methods
	}
}
