using System;
using UnityEngine;
using Billing;

namespace TankBreaker
{
    /// <summary>
    /// Sells the two star packs through the store; a paid pack adds its blocks to the save.
    /// </summary>
    public class StarBuyer : MonoBehaviour
    {
        public static Action<bool> OnPurchaseDone;

        private static readonly string[] _packIDs = { "star_pack_1", "star_pack_2" };

        private static readonly int[] _packBlocks = { 500, 3000 };

        /// <summary>
        /// True once the store has answered, whether or not it could sell anything.
        /// </summary>
        public bool InitializationDone { get; private set; }

        public void InitializePurchasing()
        {
            Store.Initialize(_packIDs, InitializedHandler);
        }

        public void BuyPack1()
        {
            Store.Purchase(_packIDs[0], PurchaseHandler);
        }

        public void BuyPack2()
        {
            Store.Purchase(_packIDs[1], PurchaseHandler);
        }

        /// <summary>
        /// The store's price text for pack 0 or 1; empty until the store has it.
        /// </summary>
        public string GetPrice(int pack)
        {
            return Store.GetPrice(_packIDs[pack]);
        }

        private void InitializedHandler(bool success)
        {
            InitializationDone = true;
        }

        private void PurchaseHandler(string productID, bool paid)
        {
            if (paid)
            {
                TankBreakerPersistence.AddBlocks(_packBlocks[Array.IndexOf(_packIDs, productID)]);
            }

            if (OnPurchaseDone != null)
            {
                OnPurchaseDone(paid);
            }
        }
    }
}
