/*
 * Requests the platform advertising id when the object wakes and keeps it in a static field for
 * other code to read.
 */
using GameCore.Common;
using UnityEngine;

namespace GameCore.Tools
{
    public class AdvertIdHelper : MonoBehaviour
    {
        public static string AdvertisingId = string.Empty;

        void Awake()
        {
            Application.RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback);
        }

        private void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg)
        {
            // With tracking disabled the id stays empty, and any error message goes unlogged as
            // well.
            if (!trackingEnabled)
                return;
            if (!string.IsNullOrEmpty(advertisingId))
            {
                AdvertisingId = advertisingId;
                Log.Write("AdvertIdHelper Id = {0}", advertisingId);
            }
            if (!string.IsNullOrEmpty(errorMsg))
            {
                Log.Write("AdvertIdHelper error {0}", errorMsg);
            }
        }
    }
}
