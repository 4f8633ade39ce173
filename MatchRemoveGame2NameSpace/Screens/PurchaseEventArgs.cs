#region File Description
//-----------------------------------------------------------------------------
// PurchaseEventArgs.cs
//
// EventArgs to pass to purchase elements - signals if player has acceptted purchase
// and whether we should quit or continue
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
#endregion

namespace MatchRemoveGame2NameSpace.Screens
{
    internal class PurchaseEventArgs : EventArgs
    {


        /// <summary>
        /// Which purchase this result refers to.
        /// </summary>
        public PurchaseScreen.PurchaseType purchaseType;

        /// <summary>
        /// How the purchase flow ended; the receiver decides from it whether to quit or continue.
        /// </summary>
        public ExitReason exitReason;

        public enum ExitReason
        {
            Exit,
            AlreadyPurchased,
            CanNotMakePurchases,
            PurchaseStarted,
            PurchaseSucceeded,
            PurchaseFailed
        };

    }
}
