// Stand-in for the PurchaseManagement billing library (Google Play / Fortumo in-app purchases):
// a plain replacement so the game runs on the desktop; it answers unpaid.
using System;
using System.Collections.Generic;

namespace PurchaseManagement
{
    /// <summary>
    /// What the client event reports: the event, the store it came from and the product.
    /// </summary>
    public class PurchaseProductData : EventArgs
    {
        public PurchaseEvent purchaseEvent;
        public IAPStore eventStoreID;
        public string productID;
        public string productPrice;
        public Dictionary<IAPStore, string> productPrices = new Dictionary<IAPStore, string>();
    }

    /// <summary>
    /// Owned, Purchased and PRODUCT_PURCHASED are one value, as the screens spell it.
    /// </summary>
    public enum PurchaseStatus
    {
        NotOwned,
        Owned,
        Purchased = Owned,
        PRODUCT_PURCHASED = Owned
    }

    /// <summary>
    /// Stores as flags; the upper-case names are the same values.
    /// </summary>
    [Flags]
    public enum IAPStore
    {
        None = 0,
        GooglePlay = 1,
        Fortumo = 2,
        All_IAPStores = GooglePlay | Fortumo,
        NONE = None,
        GOOGLE_PLAY = GooglePlay,
        FORTUMO = Fortumo,
        ALL = All_IAPStores
    }

    /// <summary>
    /// The second names (InfoSucceeded ...) are the same values as the first ones.
    /// </summary>
    public enum PurchaseEvent
    {
        REQUEST_PRODUCT_UI_DATA_SUCCESSFUL,
        REQUEST_PRODUCT_UI_DATA_FAILED,
        REQUEST_PRODUCT_UI_DATA_IAPSTORE_UNAVAILABLE,
        REQUEST_PRODUCT_UI_DATA_NO_PRODUCTS_AVAILABLE,
        PURCHASE_PRODUCT_SUCCESSFUL,
        PURCHASE_PRODUCT_CANCELLED,
        PURCHASE_PRODUCT_FAILED,
        RESTORE_PRODUCT_SUCCESSFUL,
        RESTORE_PRODUCT_CANCELLED,
        RESTORE_PRODUCT_FAILED,
        RESTORE_PRODUCT_NOT_PURCHASED,
        PURCHASE_EVENT_RESTORED,
        IAP_STORE_AVAILABLE,
        STORE_WAS_UNAVAILABLE,
        InfoSucceeded = REQUEST_PRODUCT_UI_DATA_SUCCESSFUL,
        InfoFailedBillingUnavailable = REQUEST_PRODUCT_UI_DATA_FAILED,
        PurchaseSucceeded = PURCHASE_PRODUCT_SUCCESSFUL,
        PurchaseFailedCanceled = PURCHASE_PRODUCT_CANCELLED,
        PurchaseFailedPurchaseInvalid = PURCHASE_PRODUCT_FAILED
    }
}
