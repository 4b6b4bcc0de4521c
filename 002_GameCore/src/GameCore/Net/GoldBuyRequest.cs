/*
 * Reports a finished store purchase to the game server and acts on its reply. SendBuy posts the
 * receipt, its signature and the product id, adds price and currency when both are known, and
 * queues the request. When the request finishes, RequestProcess reads the reply. A 400 error or a
 * success consumes the product through the billing plugin, and other errors that carry a message
 * are only reported. ProcessRequestGoogle is a coroutine that posts a prepared form and handles
 * the reply the same way, but without the shop UI call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using GameCore.UI;
using GameCore.UI.Shop;
using GameCore;

namespace GameCore.Net
{
	public class GoldBuyRequest : MonoBehaviour
	{
		public static void SendBuy(string json, string signature, string product_id, bool restore)
		{
			UILogList.Log(string.Format("product_id = {0}", product_id), UILogList.Tag.Purchase, true);

			var request = new global::Net.RequestClass("api/pay/google");
			request.AddToken();
			request.AddParamsPost("bill", json);
			request.AddParamsPost("sig", signature);
			request.AddParamsPost("productId", product_id);

			var ppd = PurchaseDataCollector.GetData(product_id);

			// Price and currency go out only as a pair: a missing entry, a zero price or an empty
			// currency code drops both. The invariant culture keeps a price of 1.99 as "1.99"
			// where the device locale would write "1,99".
			if (ppd != null && ppd.price > 0f && !string.IsNullOrEmpty(PurchaseDataCollector.ProductData.currency_code))
			{
				request.AddParamsPost("currency", PurchaseDataCollector.ProductData.currency_code);
				request.AddParamsPost("price", ppd.price.ToString(CultureInfo.InvariantCulture));
			}
				
			// The closure captures product_id, so each finished request is handled for its own
			// product.
			EventDelegate.Add(request.onFinish, () => RequestProcess(product_id));
			global::Net.NetSystem.inst.AddRequest(request);
		}

		static void RequestProcess(string product_id)
		{
			// Reads the static NetSystem.json, so it relies on that field holding this request's
			// reply when onFinish runs. A reply with no payResult, or a null one, changes nothing.
			if (global::Net.NetSystem.json.ContainsKey("payResult"))
			{
				var payResultObj = global::Net.NetSystem.json.GetObject("payResult");

				if (payResultObj == null) return;

				if (payResultObj.ContainsKey("error"))
				{
					var errorObj = payResultObj.GetObject("error");

					if (errorObj != null && errorObj.GetInt("code") == 400)
					{
						PurchaseMonitor.PurchaseSendError(product_id, "Ошибка 400", true);
						Prime31.GoogleIAB.consumeProduct(product_id);
					}
					else if (errorObj != null && errorObj.ContainsKey("message"))
					{
						PurchaseMonitor.PurchaseSendError(product_id, errorObj.GetString("message"));
					}
					return;
				}

				// A reply with no error and no true success flag ends here, and the product is not
				// consumed.
				if (!payResultObj.ContainsKey("success") || !payResultObj.GetBoolean("success")) return;

				UIShop_Gold.PurchaseSuccess(product_id);
				UILogList.Log("consumeProduct = " + product_id, UILogList.Tag.Purchase, true);
				Prime31.GoogleIAB.consumeProduct(product_id);

				// Lowers the counter under the Player.id_purchase key by one. An absent key reads
				// as 0, so the first success stores -1.
				string key = string.Format("{0}_purchase", "Player.id");
				int csurr = PlayerPrefs.GetInt(key, 0);
				PlayerPrefs.SetInt(key, csurr - 1);
				PurchaseDataCollector.TrackData(product_id);
				PurchaseMonitor.PurchaseFinish(product_id);
			}
		}

		IEnumerator ProcessRequestGoogle(string url, WWWForm form, string product_id, bool restore)
		{
			Debug.Log(url);
			// A null result means a request under the same purchase_<product_id> key is already
			// queued, and the coroutine ends without touching the purchase.
			QueueWWW www_ = QueueWWW.GetInstance(string.Format("purchase_{0}", product_id), url, form);
			if (www_ == null)
			{
				Debug.Log("ProcessRequestGoogle уже посылаем запрос с таким ключем");
				yield break;
			}
			while (www_.processing) yield return 0;

			if (!string.IsNullOrEmpty(www_.error))
			{
				Debug.Log(www_.error);
				PurchaseMonitor.PurchaseSendError(product_id, www_.error);
				yield break;
			}

			Debug.Log(www_.text);
			MiniJSON.JSONObject response = MiniJSON.JSONObject.Parse(www_.text);

			if (response == null) yield break;

			if (response.ContainsKey("payResult"))
			{
				var payResultObj = response.GetObject("payResult");

				if (payResultObj.ContainsKey("error"))
				{
					var errorObj = payResultObj.GetObject("error");

					int error_code = errorObj.GetInt("code");

					if (error_code == 400)
					{
						Debug.Log("purchace fatal error");

						PurchaseMonitor.PurchaseSendError(product_id, "Ошибка 400", true);

						Prime31.GoogleIAB.consumeProduct(product_id);
					}
					else if (errorObj.ContainsKey("message"))
					{
						Debug.Log(string.Format("error={0}", errorObj));

						PurchaseMonitor.PurchaseSendError(product_id, errorObj.GetString("message"));
					}

					yield break;
				}

				if (payResultObj.ContainsKey("success") && payResultObj.GetBoolean("success"))
				{
					string key = string.Format("{0}_purchase", "Player.id");
					int csurr = PlayerPrefs.GetInt(key, 0);
					PlayerPrefs.SetInt(key, csurr - 1);

					PurchaseDataCollector.TrackData(product_id);
					PurchaseMonitor.PurchaseFinish(product_id);
				}
			}

			yield break;
		}
	}
}
