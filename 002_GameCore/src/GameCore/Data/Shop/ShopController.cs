/*
 * Static shop helpers: they read shop items from the profile config, filter them by reward type,
 * check gold before a purchase and send the purchase to the REST client.
 */
using System.Collections.Generic;
using System.Linq;
using GameCore.Common.AudioSystem;
using GameCore.Net.Rest;
using GameCore.Tools;
using GameCore.UI.Common;
using GameCore.UI.Shop;


namespace GameCore.Data.Shop {
	public class ShopController {
		public ShopController() {
		}

		public static List<ShopItem> GetShopItems() {
			return Profile.Inst.value.Config.ShopItems.Values.ToList();
		}

		/// <summary>
		/// Only the first reward classifies an item, so an item whose later rewards match type is
		/// left out.
		/// </summary>
		public static List<ShopItem> GetShopItems(RewardType type) {
			var shopItems = new List<ShopItem>();
			foreach (var kvp in Profile.Inst.value.Config.ShopItems) {
				var item = kvp.Value;
				var reward = item.rewards.FirstMatch();
				if (reward.type == type) {
					shopItems.Add(item);
				}
			}

			return shopItems;
		}

		public static void BuyItem(ShopItem item, bool force = false) {
			// Gold is not checked here; VerifyBuyItem is a separate step.
			RestClient.Inst.CallBuyItem(item.id, force);
		}

		public static bool VerifyBuyItem(ShopItem item) {
			// The comparison is strict. With 100 gold and a price of 100 the check passes. With 99
			// it plays the error sound, shows a dialog whose confirm button opens the shop's gold
			// folder, and returns false.
			if (Profile.Inst.value.Gold.value < item.price) {
				AudioManager.Play("login_error");
				UIDialogs_Standart.inst.InitDialog("Недостаточно золота", "Вы можете приобрести золото в магазине", "Приобрести", UIShop.instance.OpenGoldFolder, "Закрыть", null);
				return false;
			}

			return true;
		}
	}
}
