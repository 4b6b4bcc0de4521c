using GameCore.UI;
using GameCore.UI.Common;
using GameCore.UI.Shop;

namespace GameCore
{
    /// <summary>
    /// Ends a gold purchase for the shop: unblocks it, and on an error tells the player.
    /// </summary>
    public static class PurchaseMonitor
    {
        public static void PurchaseFinish(string productId)
        {
            UILogList.Log("Purchase finished: " + productId, UILogList.Tag.Purchase, true);
            UIShop.SwitchBlock(false);
        }

        /// <summary>
        /// final: the purchase cannot be completed any more (it was consumed without credit);
        /// otherwise it stays with the store and may be sent again.
        /// </summary>
        public static void PurchaseSendError(string productId, string message, bool final = false)
        {
            UILogList.Log("Purchase error" + (final ? " (final): " : ": ") + productId + " " + message, UILogList.Tag.Purchase, true);
            UIShop.SwitchBlock(false);
            UIDialogs_Standart.inst.InitDialog("Покупка не совершена", message);
        }
    }
}
