// Stand-in for the app's Java helper InAppBillingHelper (called by src/Native.RequestPurchase): the store, which answers unpaid.
using System.Collections.Generic;

namespace AndroidStandIns
{
    public static class InAppBillingHelper
    {
        /// <summary>The item indices asked for, in order (ShopReceiver.RequestID values).</summary>
        public static readonly List<int> Requests = new List<int>();

        /// <summary>
        /// Records the request and answers unpaid: the store's own screen tells the player, no
        /// purchase is made, so nothing is sent back to the game and nothing is granted. (src holds
        /// no receiver of store results.)
        /// </summary>
        public static void requestMarket(int index)
        {
            Requests.Add(index);
            UnityEngine.Debug.Log("Store: item " + index + " was not paid for; nothing was bought.");
        }
    }
}
