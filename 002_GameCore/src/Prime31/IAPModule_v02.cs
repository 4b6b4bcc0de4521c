using System.Globalization;
using GameCore;
using GameCore.Net.Rest;
using GameCore.UI;

namespace Prime31
{
    /// <summary>
    /// The game's billing module over Prime31's Google Play plugin: asks the store for product data
    /// and starts purchases, and passes the store's answers on. A bought product goes to the game
    /// server (/payment) with its receipt; the server credits the gold and the product is consumed
    /// after that (RestClient.OnPaymentProcessed). A failed or cancelled purchase ends in
    /// PurchaseMonitor.PurchaseSendError.
    /// </summary>
    public static class IAPModule_v02
    {
        private static bool _listening;
        /// <summary>
        /// The store reports a failure without the product, so the one being bought is kept here.
        /// </summary>
        private static string _purchasing;

        public static void RequestProductData(string[] productIds)
        {
            Listen();
            GoogleIAB.queryInventory(productIds);
        }

        public static void PurchaseProduct(string productId)
        {
            Listen();
            _purchasing = productId;
            GoogleIAB.purchaseProduct(productId);
        }

        private static void Listen()
        {
            if (_listening)
            {
                return;
            }
            _listening = true;
            GoogleIABManager.queryInventoryFailedEvent += OnQueryInventoryFailed;
            GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceeded;
            GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;
        }

        private static void OnQueryInventoryFailed(string error)
        {
            UILogList.Log("Store product data failed: " + error, UILogList.Tag.Purchase, true);
        }

        /// <summary>
        /// Price and currency are sent only when they are known, as in GoldBuyRequest.
        /// </summary>
        private static void OnPurchaseSucceeded(GooglePurchase purchase)
        {
            UILogList.Log("Store purchase = " + purchase.productId, UILogList.Tag.Purchase, true);
            _purchasing = null;
            var payment = new Payment
            {
                Market = Payment.Types.Market.Google,
                ProductId = purchase.productId,
                Bill = purchase.originalJson,
                Sig = purchase.signature
            };
            var data = PurchaseDataCollector.GetData(purchase.productId);
            if (data != null && data.price > 0f && !string.IsNullOrEmpty(PurchaseDataCollector.ProductData.currency_code))
            {
                payment.Currency = PurchaseDataCollector.ProductData.currency_code;
                payment.Price = data.price.ToString(CultureInfo.InvariantCulture);
            }
            RestClient.Inst.CallPaymentProcess(payment);
        }

        private static void OnPurchaseFailed(string error, int response)
        {
            var productId = _purchasing;
            _purchasing = null;
            PurchaseMonitor.PurchaseSendError(productId, error + " (" + response + ")");
        }
    }
}
