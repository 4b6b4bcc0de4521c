using System.Collections.Generic;
using System.Globalization;
using GameCore.Data;
using GameCore.UI;
using GameCore.UI.Shop;

namespace GameCore
{
    /// <summary>
    /// Keeps the price data of the gold packs for the shop and for the purchase reports: collected
    /// from the server's price list each time the profile syncs its gold offers.
    /// </summary>
    public static class PurchaseDataCollector
    {
        public class ProductData
        {
            /// <summary>
            /// The currency of the prices, e.g. "RUB".
            /// </summary>
            public static string currency_code;
            public float price;
            /// <summary>
            /// The price as shown, e.g. "99 RUB".
            /// </summary>
            public string price_string;
        }

        private static readonly Dictionary<string, ProductData> _data = new Dictionary<string, ProductData>();

        /// <summary>
        /// Null for a product with no collected price.
        /// </summary>
        public static ProductData GetData(string productId)
        {
            ProductData data;
            return _data.TryGetValue(productId, out data) ? data : null;
        }

        /// <summary>
        /// Takes the profile's gold offers as the shop's products and their prices.
        /// </summary>
        public static void CollectDataStatic(Profile profile)
        {
            _data.Clear();
            UIShop_Gold.listOfProducts.Clear();
            foreach (var product in profile.GoldProducts.Products)
            {
                var currency = product.Currency.ToString().ToUpperInvariant();
                ProductData.currency_code = currency;
                _data[product.Id] = new ProductData
                {
                    price = product.Price,
                    price_string = product.Price.ToString(CultureInfo.InvariantCulture) + " " + currency
                };
                UIShop_Gold.listOfProducts.Add(new UIShop_Gold.ProductDataShop(product));
            }
        }

        /// <summary>
        /// Records a completed purchase with its price in the purchase log.
        /// </summary>
        public static void TrackData(string productId)
        {
            var data = GetData(productId);
            UILogList.Log("Purchase tracked: " + productId + (data != null ? " " + data.price_string : string.Empty), UILogList.Tag.Purchase, true);
        }
    }
}
