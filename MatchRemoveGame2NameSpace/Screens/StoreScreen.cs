/*
 * Shows the in-app purchase store. On activation it loads textures and fonts, reads each product's
 * purchase state from the purchase manager service and the share state from the level handler
 * service, and builds up to three tappable price buttons. It then registers PurchaseEventHandler
 * with the purchase manager and asks for product data. The manager's later events fill in prices
 * per store, mark products as bought and clear the request flags. A tap starts a purchase in the
 * store whose price box was tapped, and purchaseRequestActive blocks a second request until a
 * result event arrives.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MatchRemoveGame2NameSpace;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using PurchaseManagement;
#endregion

namespace MatchRemoveGame2NameSpace.Screens
{
    /// <summary>
    /// The store screen offers the in-app purchases of the game.
    /// </summary>
    class StoreScreen : PhoneMenuScreen
    {
        #region Fields
        /// <summary>
        /// Serves as both the y of the first button and, plus 10, the step between buttons, so the
        /// buttons sit at y 140, 290 and 440.
        /// </summary>
        const int START_BUTTON_DISTANCE = 140;
        /// <summary>
        /// These are the size the background image is drawn for. Activate scales both by viewport
        /// height over 800, so the 3:5 aspect ratio is kept.
        /// </summary>
        const int SOURCE_BACKGROUND_WIDTH_MENU = 480;
        const int SOURCE_BACKGROUND_HEIGHT_MENU = 800;
        Texture2D backgroundTexture;
        Texture2D signTexture;
        Texture2D buttonBackground;
        Texture2D buttonBackground_NoBorder;
        Texture2D googlePlayBoxTexture, fortumoBoxTexture;

        SpriteFont font, priceFont;

        Color textColor = new Color(200, 69, 41);
        Color priceColor = Color.Black;
        Color purchasedColor = Color.DimGray;

        StoreItemButton fullGameButton, unlimitedHintsButton, unrestrictedLevelsButton, facebookButton, restoreButton;
        float backgroundScale;
        
        /// <summary>
        /// Holds validated price strings cached from the latest product data.
        /// RESTORE_PRODUCT_NOT_PURCHASED shows them again, so each stays "" until data for its
        /// product has arrived.
        /// </summary>
        string fullGamePrice = "";
        string unlimitedHintsPrice = "";
        string unrestrictedLevelsPrice = "";

        /// <summary>
        /// These start false, are read in Activate from the purchase manager and level handler, and
        /// are set to true by the success events.
        /// </summary>
        bool fullGamePurchased, unlimitedHintsPurchased, unrestrictedLevelsPurchased, facebookPurchased;
        /// <summary>
        /// Set when product data is requested and cleared by any data, failure or success event.
        /// While it is set, a re-activation does not ask for the data again.
        /// </summary>
        bool infoRequestActive = false;
        /// <summary>
        /// Set when a tap starts a purchase and cleared by the success, cancelled or failed events.
        /// While it is set, the tap handlers ignore further taps.
        /// </summary>
        bool purchaseRequestActive = false;
        /// <summary>
        /// Holds IsStoreAvailable as read on a full activation. Every purchase path and the data
        /// request check it.
        /// </summary>
        bool canPurchase = false;
        bool showPrices = false;

        PurchaseManagement.IPurchaseManager purchaseManager;
        ILevelHandler levelHandler;

        /// <summary>
        /// Holds the handle from audioPolicy.LoadSong, which is loaded again on every activation.
        /// </summary>
        int songID;
        int priceSoundID;
        #endregion
        #region Initialization
        /// <summary>
        /// Passes "Store" to the menu base, marks the screen serializable, accepts only taps, and
        /// fades in and out over half a second each.
        /// </summary>
        public StoreScreen() : base("Store")
        {
            base.IsSerializable = true;
            base.IsPopup = false;
            EnabledGestures = GestureType.Tap;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void Activate(bool instancePreserved)
        {
            base.Activate(instancePreserved);

            // Services, assets and buttons are built only when no preserved instance exists. A
            // preserved instance keeps them and goes straight to the event registration below.
            if (!instancePreserved)
            {
                float buttonY = START_BUTTON_DISTANCE;

                // The "as" cast yields null when no such service is registered, and the next lines
                // use the result without a check.
                purchaseManager = ScreenManager.Game.Services.GetService(typeof(IPurchaseManager)) as IPurchaseManager;
                IAPStore store = purchaseManager.GetAvailableStores();
                canPurchase = purchaseManager.IsStoreAvailable();

                // For example, a 1280-pixel-high viewport gives a scale of 1.6, so the background
                // is loaded at 768 by 1280. An 800-pixel viewport loads it at 480 by 800.
                backgroundScale = (float)ScreenManager.Game.GraphicsDevice.Viewport.Height / (float)SOURCE_BACKGROUND_HEIGHT_MENU;
                backgroundTexture = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "background_menu_lp.jpg", (int)(backgroundScale * SOURCE_BACKGROUND_WIDTH_MENU), (int)(backgroundScale * SOURCE_BACKGROUND_HEIGHT_MENU));

                signTexture = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "award_sign.png");

                buttonBackground = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "paper.png");
                buttonBackground_NoBorder = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "paper_noborder.png");

                // These content-pipeline assets are released by content.Unload in Unload. The
                // stream-loaded textures above are disposed there one by one.
                googlePlayBoxTexture = content.Load<Texture2D>("graphics/googleplaybox");
                fortumoBoxTexture = content.Load<Texture2D>("graphics/fortumoplaybox");

                font = ScreenManager.titleFont;
                priceFont = content.Load<SpriteFont>("pricefont");

                // Purchase state is read per product ID. The same ID strings are used in the tap
                // handlers and in PurchaseEventHandler, so they must stay in step.
                unlimitedHintsPurchased = purchaseManager.GetProductPurchaseStatus("unlimitedhints") == PurchaseStatus.PRODUCT_PURCHASED;
                unrestrictedLevelsPurchased = purchaseManager.GetProductPurchaseStatus("unlockedlevels") == PurchaseStatus.PRODUCT_PURCHASED;

                levelHandler = ScreenManager.Game.Services.GetService(typeof(ILevelHandler)) as ILevelHandler;
                // facebookButton_Tapped stores the value 1 before opening its link. On the next
                // full activation that value is promoted to FB_SUCCESSED, so facebookPurchased
                // below becomes true.
                if (levelHandler.getScoreList().fb_like == 1) // if the user has pressed the SHARE on FB but not yet sucesfully posted, checks if login session finished succesfully
                {
                    levelHandler.setFBstatus(PhoneConstants.FB_SUCCESSED); 
                } 

                facebookPurchased = levelHandler.getScoreList().fb_like == PhoneConstants.FB_SUCCESSED; 

                // Clearing first means the list holds only the buttons created below.
                MenuButtons.Clear();

                // Each button gets a centre-like position, a 450 by 140 size and a small tilt
                // given in degrees.
                unlimitedHintsButton = new StoreItemButton(ScreenManager.Game, StoreItemButton.Type.TitleDescriptionPriceBoxes, new Vector2(252, buttonY), 450, 140, Global.DegreesToRadians(2));
                unlimitedHintsButton.SetBackground(buttonBackground_NoBorder);
                unlimitedHintsButton.SetTitle(Localization.String_Purchase_HintsTitle.ToUpper(), font, textColor);
                unlimitedHintsButton.SetDescription(Localization.String_Purchase_HintsDescription.ToUpper(), font, textColor);
                unlimitedHintsButton.SetPurchased(unlimitedHintsPurchased);

                // Adds one empty price box per store flag set in store. The int value of the flag
                // becomes the box ID, which GetTappedPriceID returns and the tap handlers cast
                // back to IAPStore. The price text stays null until
                // REQUEST_PRODUCT_UI_DATA_SUCCESSFUL supplies it.
                if (store.HasFlag(IAPStore.GOOGLE_PLAY))
                {
                    unlimitedHintsButton.AddPrice((int)IAPStore.GOOGLE_PLAY, googlePlayBoxTexture, null, Color.Black, priceFont);
                }
                if (store.HasFlag(IAPStore.FORTUMO))
                {
                    unlimitedHintsButton.AddPrice((int)IAPStore.FORTUMO, fortumoBoxTexture, null, Color.Black, priceFont);
                }

                unlimitedHintsButton.Tapped += hintsButton_Tapped;
                MenuButtons.Add(unlimitedHintsButton);
                buttonY += START_BUTTON_DISTANCE + 10;

                unrestrictedLevelsButton = new StoreItemButton(ScreenManager.Game, StoreItemButton.Type.TitleDescriptionPriceBoxes, new Vector2(230, buttonY), 450, 140, Global.DegreesToRadians(-1));
                unrestrictedLevelsButton.SetBackground(buttonBackground_NoBorder);
                unrestrictedLevelsButton.SetTitle(Localization.String_Purchase_LevelsTitle.ToUpper(), font, textColor);
                unrestrictedLevelsButton.SetDescription(Localization.String_Purchase_LevelsDescription.ToUpper(), font, textColor);
                unrestrictedLevelsButton.SetPurchased(unrestrictedLevelsPurchased);

                if (store.HasFlag(IAPStore.GOOGLE_PLAY))
                {
                    unrestrictedLevelsButton.AddPrice((int)IAPStore.GOOGLE_PLAY, googlePlayBoxTexture, null, Color.Black, priceFont);
                }
                if (store.HasFlag(IAPStore.FORTUMO))
                {
                    unrestrictedLevelsButton.AddPrice((int)IAPStore.FORTUMO, fortumoBoxTexture, null, Color.Black, priceFont);
                }
                
                unrestrictedLevelsButton.Tapped += levelsButton_Tapped;
                MenuButtons.Add(unrestrictedLevelsButton);
                buttonY += START_BUTTON_DISTANCE + 10;

                // The share button appears when sharing already succeeded or unlockedLevels is
                // below MAX_UNLOCKED_LEVELS. Otherwise it is left out and buttonY does not
                // advance.
                if (levelHandler.getScoreList().fb_like == PhoneConstants.FB_SUCCESSED || levelHandler.getScoreList().unlockedLevels < PhoneConstants.MAX_UNLOCKED_LEVELS)
                {
                    facebookButton = new StoreItemButton(ScreenManager.Game, StoreItemButton.Type.TitleDescriptionPrice, new Vector2(244, buttonY), 450, 140, Global.DegreesToRadians(-3));
                    facebookButton.SetBackground(buttonBackground);
                    facebookButton.SetTitle(Localization.String_Purchase_FBTitle.ToUpper(), font, textColor);
                    facebookButton.SetDescription(Localization.String_Purchase_FBDescription.ToUpper(), font, textColor);
                    // A finished share shows the "liked" text in grey; an open one shows the
                    // "free" text in black.
                    if (facebookPurchased)
                    {
                        facebookButton.SetPrice(Localization.String_Purchase_Liked.ToUpper(), font, purchasedColor);
                    }
                    else
                    {
                        facebookButton.SetPrice(Localization.String_Purchase_Free.ToUpper(), font, priceColor);
                    }
                    facebookButton.Tapped += facebookButton_Tapped;
                    MenuButtons.Add(facebookButton);
                    buttonY += START_BUTTON_DISTANCE + 10;
                }
            }

            //This needs to be set/reset after every screen activation, because any other screen 
            //might override it with their own event handlers
            purchaseManager.SetupClientEvent(PurchaseEventHandler);
            // Product data is requested only when no request is already open, at least one product
            // is unbought, and the store was reachable. This runs on preserved activations too.
            if (!infoRequestActive)
            {
                if (!fullGamePurchased || !unlimitedHintsPurchased || !unrestrictedLevelsPurchased)
                {
                    if (canPurchase)
                    {
                        infoRequestActive = true;
                        purchaseManager.RequestProductUIData(IAPStore.ALL);
                        showPrices = true;
                    }
                }
            }

            // The song is loaded and started on every activation, preserved or not.
            songID = audioPolicy.LoadSong("Matches_new_background_iap_advert");
            audioPolicy.PlaySong(songID, true, true);
        }

        /// <summary>
        /// Unloads graphics content used by the screen.
        /// </summary>
        public override void Unload()
        {
            // Only the textures from Global.LoadTextureStream are disposed here. Nulling them lets
            // the checks skip them if Unload runs again; the pipeline textures and fonts go with
            // content.Unload.
            if (backgroundTexture != null)
            {
                this.backgroundTexture.Dispose();
                this.backgroundTexture = null;
            }
            if (buttonBackground != null)
            {
                this.buttonBackground.Dispose();
                this.buttonBackground = null;
            }
            if (signTexture != null)
            {
                this.signTexture.Dispose();
                this.signTexture = null;
            }
            if (buttonBackground_NoBorder != null)
            {
                this.buttonBackground_NoBorder.Dispose();
                this.buttonBackground_NoBorder = null;
            }

            content.Unload();
            base.Unload();
        }

        private void ExitStoreScreen()
        {
            // Replaces this screen with a new main menu through LoadingScreen.
            LoadingScreen.Load(ScreenManager, false, null, 0, 0, new PhoneMainMenuScreen());
        }

        /// <summary>
        /// A back or cancel request loads the main menu before the base handling runs.
        /// </summary>
        protected override void OnCancel()
        {
            ExitStoreScreen();
            base.OnCancel();
        }
        #endregion
        #region Handle Input
        /// <summary>
        /// Starts the hints purchase only when the store is available, no purchase is pending and
        /// hints are not yet bought; otherwise the tap is ignored. The store is the one whose price
        /// box was tapped, recovered from its ID.
        /// </summary>
        void hintsButton_Tapped(object sender, EventArgs e)
        {
            IAPStore store = IAPStore.NONE;
            if(canPurchase && !purchaseRequestActive && !unlimitedHintsPurchased)
            {
                purchaseRequestActive = true;
                store = (IAPStore)((StoreItemButton)sender).GetTappedPriceID();
                purchaseManager.PurchaseProduct("unlimitedhints", store); 
            }
        }
        /// <summary>
        /// Follows the same guard and flow as hintsButton_Tapped, for the unlockedlevels product
        /// and its own purchased flag.
        /// </summary>
        void levelsButton_Tapped(object sender, EventArgs e)
        {
            IAPStore store = IAPStore.NONE;
            if (canPurchase && !purchaseRequestActive && !unrestrictedLevelsPurchased)
            {
                purchaseRequestActive = true;
                store = (IAPStore)((StoreItemButton)sender).GetTappedPriceID();
                purchaseManager.PurchaseProduct("unlockedlevels", store);
            }
        }
        /// <summary>
        /// When sharing is not done, the tap stores status 1 with the level handler and opens a
        /// link through the game's LaunchURL. The next full Activate turns 1 into FB_SUCCESSED.
        /// Once sharing is done, a tap does nothing.
        /// </summary>
        void facebookButton_Tapped(object sender, EventArgs e)
        {
            if (!facebookPurchased)
            {
                string url = "http://www.renlevandesign.com/fb/follow_fb_tw_wb.php";
                levelHandler.setFBstatus(1);

                ((MatchRemoveGame2)ScreenManager.Game).LaunchURL(url);
            }
        }

        /// <summary>
        /// Under the same store and pending-request guards, sets purchaseRequestActive when any
        /// product is still unbought.
        /// </summary>
        void restoreButton_Tapped(object sender, EventArgs e)
        {
            if (canPurchase && !purchaseRequestActive)
            {
                if (!fullGamePurchased || !unlimitedHintsPurchased || !unrestrictedLevelsPurchased)
                {
                    purchaseRequestActive = true;
                }
            }
        }
        #endregion
        #region Update and Draw
        public override void Draw(GameTime gameTime)
        {
            //Draw the background
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            // fullscreen is the destination, and rectangleBackground covers the whole loaded
            // texture, so the image is stretched to the viewport.
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteBatch spriteBatch_back = ScreenManager.SpriteBatch_back;

            // Using TransitionAlpha as an equal grey level darkens the background in step with the
            // screen's fade.
            Color colorBackground = new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha);
            Rectangle rectangleBackground = new Rectangle(0, 0, backgroundTexture.Width, backgroundTexture.Height);
            // The background uses its own immediate batch, ended before the menu batch begins, so
            // it sits behind everything drawn after.
            spriteBatch_back.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null);
            spriteBatch_back.Draw(backgroundTexture, fullscreen, rectangleBackground, colorBackground, 0, Vector2.Zero, SpriteEffects.None, 1);
            spriteBatch_back.End();

            //Draw the menu
            spriteBatch.Begin(SpriteSortMode.BackToFront, null, null, null, null, null, ScreenManager.Scale);

            // The sign is centred on (240, 28) by subtracting its centroid. Under BackToFront
            // sorting, higher depths are drawn first, so the sign at 0.6 lies beneath every title
            // layer at 0.40 to 0.44.
            spriteBatch.Draw(signTexture, new Vector2(240, 28f) - Global.GetTextureCentroid(signTexture), signTexture.Bounds, Color.White * TransitionAlpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.6f);

            string title = Localization.String_Button_Store.ToUpper();
            // The title is drawn at 60 percent size, and the font-derived draw offset is scaled by
            // the same factor so it matches the shrunken text.
            float scale = 0.6f;
            Vector2 titlePosition = Global.GetStringDrawPosition(title, ScreenManager.titleFont) * scale;
            // The title is built from layered copies around (240, 28): six shadows at depth 0.44,
            // three border copies at 0.41 to 0.43, and the filler at 0.40. BackToFront draws the
            // filler last, so it ends up on top.
            spriteBatch.DrawString(ScreenManager.titleFont, title, new Vector2(238, 30) + titlePosition, new Color(149, 121, 91) * TransitionAlpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0.44f);// dark shadow bottom right
            spriteBatch.DrawString(ScreenManager.titleFont, title, new Vector2(238, 26) + titlePosition, new Color(149, 121, 91) * TransitionAlpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0.44f); // dark shadow top right
            spriteBatch.DrawString(ScreenManager.titleFont, title, new Vector2(237, 28) + titlePosition, new Color(149, 121, 91) * TransitionAlpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0.44f);	// dark shadow left
            spriteBatch.DrawString(ScreenManager.titleFont, title, new Vector2(242, 30) + titlePosition, new Color(149, 121, 91) * TransitionAlpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0.44f); // dark shadow bottom left
            spriteBatch.DrawString(ScreenManager.titleFont, title, new Vector2(242, 26) + titlePosition, new Color(149, 121, 91) * TransitionAlpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0.44f); // dark shadow top left
            spriteBatch.DrawString(ScreenManager.titleFont, title, new Vector2(243, 28) + titlePosition, new Color(149, 121, 91) * TransitionAlpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0.44f); // dark shadow right

            spriteBatch.DrawString(ScreenManager.titleFont, title, new Vector2(240, 26) + titlePosition, new Color(129, 101, 71) * TransitionAlpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0.43f); // brown text border top
            spriteBatch.DrawString(ScreenManager.titleFont, title, new Vector2(240, 27) + titlePosition, new Color(255, 255, 255) * TransitionAlpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0.42f); // holosilver text middle
            spriteBatch.DrawString(ScreenManager.titleFont, title, new Vector2(240, 29) + titlePosition, new Color(119, 91, 61) * TransitionAlpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0.41f); // brown text border bottom
            spriteBatch.DrawString(ScreenManager.titleFont, title, new Vector2(239, 28) + titlePosition, new Color(119, 91, 61) * TransitionAlpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0.41f); // brown text border left
            spriteBatch.DrawString(ScreenManager.titleFont, title, new Vector2(241, 28) + titlePosition, new Color(119, 91, 61) * TransitionAlpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0.41f); // brown text border right
            spriteBatch.DrawString(ScreenManager.titleFont, title, new Vector2(240, 28) + titlePosition, new Color(229, 209, 171) * TransitionAlpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0.40f);// brown text filler

            // Each MenuButtons entry is cast to StoreItemButton; every button Activate adds is of
            // that type.
            foreach (Button button in MenuButtons)
            {
                ((StoreItemButton)button).Draw(this, 0);
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }
        #endregion

        #region IAP Callback Handling

        /// <summary>
        /// Receives every event from the purchase manager once registered in Activate. eventStoreID
        /// tells which store sent the event and picks both the box texture and the price box ID.
        /// </summary>
        void PurchaseEventHandler(object sender, PurchaseProductData productData)
        {
            string price = null;
            IAPStore store = productData.eventStoreID;
            Texture2D box = null;
            
            switch (productData.purchaseEvent)
            {
                #region RequestProductUIData_SUCCESSFUL
                // Data for one product from one store arrives per event. Example: unlimitedhints
                // from a store flag takes that store's entry from productPrices, validates it,
                // caches it and passes it to AddPrice with that store's ID.
                case PurchaseEvent.REQUEST_PRODUCT_UI_DATA_SUCCESSFUL:
                    infoRequestActive = false;
                    if (store == IAPStore.FORTUMO)
                    {
                        box = fortumoBoxTexture;
                        Console.WriteLine("IAPStoreAvailable: Fortumo");
                    }
                    else if (store == IAPStore.GOOGLE_PLAY)
                    {
                        box = googlePlayBoxTexture;
                        Console.WriteLine("IAPStoreAvailable: GooglePlay");
                    }
                    // The full-game price comes from productPrice rather than the per-store map,
                    // and the button is updated only if it exists.
                    if (productData.productID == "fullgame" && !fullGamePurchased)
                    {
                        price = ValidatePriceString(priceFont, productData.productPrice);
                        fullGamePrice = price;
                        if (fullGameButton != null)
                            fullGameButton.SetPrice(price, priceFont, priceColor);
                    }
                    else if (productData.productID == "unlimitedhints")
                    {
                        // TryGetValue leaves price null when the map has no entry for this store,
                        // and then no price text is set.
                        productData.productPrices.TryGetValue(store, out price);
                        if (price != null)
                        {
                            unlimitedHintsPrice = ValidatePriceString(priceFont, price);
                            unlimitedHintsButton.AddPrice((int)store, box, unlimitedHintsPrice, Color.Black, priceFont);
                        }
                    }
                    else if (productData.productID == "unlockedlevels" && !unrestrictedLevelsPurchased)
                    {
                        productData.productPrices.TryGetValue(store, out price);
                        if (price != null)
                        {
                            unrestrictedLevelsPrice = ValidatePriceString(priceFont, price);
                            unrestrictedLevelsButton.AddPrice((int)store, box, unrestrictedLevelsPrice, Color.Black, priceFont);
                        }
                    }                    
                    break;
                #endregion
                #region RequestProductUIData_FAILED
                case PurchaseEvent.REQUEST_PRODUCT_UI_DATA_FAILED:
                    infoRequestActive = false;
                    break;
                #endregion
                #region PurchaseProduct_SUCCESSFUL / RestoreProduct_SUCCESSFUL
                // Purchase and restore success are handled alike. Both request flags are cleared,
                // and the product is marked bought on its button and in its flag, so later taps on
                // it are ignored.
                case PurchaseEvent.PURCHASE_PRODUCT_SUCCESSFUL:
                case PurchaseEvent.RESTORE_PRODUCT_SUCCESSFUL:
                    infoRequestActive = false;
                    purchaseRequestActive = false;
                    if (productData.productID == "fullgame" && !fullGamePurchased)
                    {
                        if (fullGameButton != null)
                        {
                            fullGameButton.SetPrice(Localization.String_Purchase_Purchased.ToUpper(), font, purchasedColor);
                            fullGamePurchased = true;
                        }


                        // After a full-game purchase the share button is taken out of MenuButtons,
                        // so it is no longer drawn.
                        if (facebookButton != null)
                        {
                            MenuButtons.Remove(facebookButton);
                        }
                    }
                    if (productData.productID == "unlimitedhints")
                    {
                        unlimitedHintsButton.SetPurchased(true);
                        unlimitedHintsPurchased = true;
                    }
                    if (productData.productID == "unlockedlevels")
                    {
                        unrestrictedLevelsButton.SetPurchased(true);
                        unrestrictedLevelsPurchased = true;
                    }
                    break;
                #endregion
                #region PurchaseProduct_CANCELLED / RestoreProduct_CANCELLED
                // Cancel and failure only release the purchase lock and leave every purchased flag
                // as it was.
                case PurchaseEvent.PURCHASE_PRODUCT_CANCELLED:
                case PurchaseEvent.RESTORE_PRODUCT_CANCELLED:
                    purchaseRequestActive = false;
                    break;
                #endregion
                #region PurchaseProduct_FAILED? / RestoreProduct_FAILED?
                case PurchaseEvent.PURCHASE_PRODUCT_FAILED:
                case PurchaseEvent.RESTORE_PRODUCT_FAILED:
                    purchaseRequestActive = false;
                    break;
                #endregion
                #region RestoreProduct_NOT_PURCHASED
                // When a restore finds the product unbought, its flag is cleared and its cached
                // price is shown again; that is "" if no data has arrived.
                case PurchaseEvent.RESTORE_PRODUCT_NOT_PURCHASED:
                    if (productData.productID == "unlimitedhints")
                    {
                        unlimitedHintsPurchased = false;
                        unlimitedHintsButton.SetPrice(unlimitedHintsPrice, priceFont, priceColor);
                    }
                    if (productData.productID == "unlockedlevels")
                    {
                        unrestrictedLevelsPurchased = false;
                        unrestrictedLevelsButton.SetPrice(unrestrictedLevelsPrice, priceFont, priceColor);
                    }
                    break;
                #endregion
                #region IAPStoreAvailable
                // When a store becomes available later, empty price boxes for it are added to both
                // product buttons. Product data is then requested for that store alone, and the
                // SUCCESSFUL event fills the boxes in.
                case PurchaseEvent.IAP_STORE_AVAILABLE:
                    if (store == IAPStore.FORTUMO)
                    {
                        box = fortumoBoxTexture;
                        Console.WriteLine("IAPStoreAvailable: Fortumo");
                    }
                    else if (store == IAPStore.GOOGLE_PLAY)
                    {
                        box = googlePlayBoxTexture;
                        Console.WriteLine("IAPStoreAvailable: GooglePlay");
                    }
                    unlimitedHintsButton.AddPrice((int)store, box, null, Color.Black, priceFont);
                    unrestrictedLevelsButton.AddPrice((int)store, box, null, Color.Black, priceFont);

                    purchaseManager.RequestProductUIData(store);
                    break;
                #endregion
                #region RequestProductUIData_IAPStoreUnavailable, RequestProductUIData_NoProductAvailable, Store_was_unavailable
                // These events and any unlisted ones change nothing.
                case PurchaseEvent.REQUEST_PRODUCT_UI_DATA_IAPSTORE_UNAVAILABLE:
                case PurchaseEvent.REQUEST_PRODUCT_UI_DATA_NO_PRODUCTS_AVAILABLE:
                case PurchaseEvent.STORE_WAS_UNAVAILABLE:
                #endregion
                default:
                    break;
            }
        }

        /// <summary>
        /// Check that a string doesn't contain any invalid characters that may crash the game if a connection error happens and is not handled
        /// </summary>
        private string ValidatePriceString(SpriteFont priceFont, string priceString)
        {
            // The string is upper-cased, then only characters the price font can draw are kept, so
            // DrawString never meets a glyph the font lacks.
            string ans = priceString.ToUpper();
            string newNumberString = "";
            ReadOnlyCollection<char> characters = priceFont.Characters;

            // separatorPresent is true right after a dropped character, and a period in that
            // position is dropped as well. Example: a currency sign missing from the font followed
            // by ".99" leaves "99", while "1.99" with all glyphs present stays "1.99".
            bool separatorPresent = false;
            for (int i = 0; i < ans.Length; i++)
            {
                char currentChar = ans[i];
                if (currentChar == (char)1643)//replace the arabic separator with the english one
                    currentChar = ',';
                if (characters.Contains(currentChar)) //try to preserve only numbers and no invalid chars
                {
                    if (currentChar == '.' && separatorPresent)//drop a period that follows a removed character
                        separatorPresent = true;
                    else
                    {
                        newNumberString += currentChar.ToString();
                        separatorPresent = false;
                    }
                }
                else
                    separatorPresent = true;
            }
            // Trims spaces kept at the ends. For example, "€ 1,99" with a missing euro sign
            // becomes " 1,99" and then "1,99".
            newNumberString = newNumberString.Trim(' ');

            return newNumberString;
        }
        #endregion
    }
}
