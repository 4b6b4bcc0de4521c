// Stand-in for Prime31's Google Play billing plugin (GoogleIAB, GoogleIABManager and its events,
// GooglePurchase). Billing is not rebuilt: this store answers unpaid. A purchase is cancelled, nothing
// is ever bought, so nothing can be consumed, and the store knows no product data. As with the real
// plugin, results arrive later (the next frame) through GoogleIABManager's events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public static class GoogleIAB
    {
        /// <summary>Asks the store for product data: the stand-in store has none.</summary>
        public static void queryInventory(string[] skus)
        {
            GoogleIABManager.Post(() => GoogleIABManager.QueryInventoryFailed("Billing is not available"));
        }

        public static void purchaseProduct(string sku)
        {
            GoogleIABManager.Post(() => GoogleIABManager.PurchaseFailed("User canceled", 1));
        }

        /// <summary>Uses up a bought product so that it can be bought again; one never bought fails.</summary>
        public static void consumeProduct(string sku)
        {
            GoogleIABManager.Post(() => GoogleIABManager.ConsumeFailed("Item not owned: " + sku));
        }
    }

    public class GooglePurchase
    {
        public string productId;
        public string orderId;
        /// <summary>The receipt as the store signed it, and its signature.</summary>
        public string originalJson;
        public string signature;
    }

    /// <summary>Where the store's answers arrive; a hidden object made on the first call delivers them each frame.</summary>
    public class GoogleIABManager : MonoBehaviour
    {
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        static GoogleIABManager _instance;
        static readonly Queue<Action> _answers = new Queue<Action>();

        internal static void Post(Action answer)
        {
            if (_instance == null)
            {
                var go = new GameObject("GoogleIABManager");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<GoogleIABManager>();
            }
            _answers.Enqueue(answer);
        }

        void Update()
        {
            while (_answers.Count > 0)
                _answers.Dequeue()();
        }

        internal static void QueryInventoryFailed(string error)
        {
            if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error);
        }

        internal static void PurchaseFailed(string error, int response)
        {
            if (purchaseFailedEvent != null) purchaseFailedEvent(error, response);
        }

        internal static void ConsumeFailed(string error)
        {
            if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error);
        }
    }
}
