// Stand-in for the PurchaseManagement billing library (Google Play / Fortumo in-app purchases):
// a plain replacement so the game runs on the desktop; it answers unpaid.
using System;
using System.Collections.Generic;

namespace PurchaseManagement
{
    public interface IPurchaseManager
    {
        bool IsStoreAvailable();
        IAPStore GetAvailableStores();
        List<IAPStore> GetAvailableStoreList();
        /// <summary>
        /// One handler slot: each call replaces the handler, null clears it.
        /// </summary>
        void SetupClientEvent(EventHandler<PurchaseProductData> clientEvent);
        PurchaseStatus GetProductPurchaseStatus(string productId);
        void RequestProductUIData(IAPStore store);
        void PurchaseProduct(string productId, IAPStore store);
        bool HasEnumFlag<T>(T value, T flag) where T : Enum;
    }

    /// <summary>
    /// Google Play is there but gives no prices, every purchase is cancelled and no product is
    /// owned. Answers reach the client event synchronously, inside the call that asked.
    /// </summary>
    public class PurchaseManager : IPurchaseManager
    {
        EventHandler<PurchaseProductData> clientEvent;
        HashSet<string> owned = new HashSet<string>();

        public bool IsStoreAvailable()
        {
            return true;
        }

        public IAPStore GetAvailableStores()
        {
            return IAPStore.GooglePlay;
        }

        public List<IAPStore> GetAvailableStoreList()
        {
            return new List<IAPStore> { IAPStore.GooglePlay };
        }

        public void SetupClientEvent(EventHandler<PurchaseProductData> clientEvent)
        {
            this.clientEvent = clientEvent;
        }

        public PurchaseStatus GetProductPurchaseStatus(string productId)
        {
            return owned.Contains(productId) ? PurchaseStatus.Owned : PurchaseStatus.NotOwned;
        }

        public void RequestProductUIData(IAPStore store)
        {
            Answer(PurchaseEvent.REQUEST_PRODUCT_UI_DATA_FAILED, store, null);
        }

        public void PurchaseProduct(string productId, IAPStore store)
        {
            Answer(PurchaseEvent.PURCHASE_PRODUCT_CANCELLED, store, productId);
        }

        public bool HasEnumFlag<T>(T value, T flag) where T : Enum
        {
            return value.HasFlag(flag);
        }

        /// <summary>
        /// Marks a product owned; for tests only.
        /// </summary>
        internal void SetOwnedForTest(string productId)
        {
            owned.Add(productId);
        }

        void Answer(PurchaseEvent purchaseEvent, IAPStore store, string productId)
        {
            if (clientEvent != null)
            {
                clientEvent(this, new PurchaseProductData { purchaseEvent = purchaseEvent, eventStoreID = store, productID = productId });
            }
        }
    }
}
