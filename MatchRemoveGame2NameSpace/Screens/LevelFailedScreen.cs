/*
 * Popup shown when a level is failed. The constructor records a score of 0 for the level, keeps
 * the shared score list and purchase manager, and adds replay, hint and exit buttons. A hint
 * restarts the level through Reset(true) when the unlimited-hints product is owned, or once per
 * day of the year otherwise. When neither applies, a PurchaseScreen opens, and its result comes
 * back through purchaseExit.
 */
using System;
using Microsoft.Xna.Framework;
using GameStateManagement;
using Microsoft.Xna.Framework.Graphics;
namespace MatchRemoveGame2NameSpace.Screens
{
    class LevelFailedScreen : PhonePopupScreen
    {
        ILevelHandler levelHandler;
        LevelScoreList scorelist;
        PurchaseManagement.IPurchaseManager purchaseManager;

        public LevelFailedScreen(GameplayScreen screen,int levelPack, int level)
            : base(screen, levelPack, level, 0, "level_failed", Localization.String_Transponder_Failed, new Color(255, 30, 0))
        {
            levelHandler = screen.ScreenManager.Game.Services.GetService(typeof(ILevelHandler)) as ILevelHandler;
            // Passing 0 records the attempt as failed for this level before any button is shown.
            levelHandler.updateHighscores(levelPack,level,0);
            scorelist = levelHandler.getScoreList();
            purchaseManager = screen.ScreenManager.Game.Services.GetService(typeof(PurchaseManagement.IPurchaseManager)) as PurchaseManagement.IPurchaseManager;
   
            int dy = 90;
            int y = dy;          

            LabelButton replayButton = new LabelButton(new Vector2(105f, 450), Localization.String_Button_Replay.ToUpper());
            replayButton.Tapped += new EventHandler<EventArgs>(replayButton_Tapped);
            MenuButtons.Add(replayButton);

            LabelButton hintButton = new LabelButton(new Vector2(105f, 450 + y), Localization.String_Button_Hint);
            hintButton.Tapped += new EventHandler<EventArgs>(hintButton_Tapped);
            MenuButtons.Add(hintButton);

            y += dy;

            LabelButton exitButton = new LabelButton(new Vector2(105f, 450 + y), Localization.String_Button_ExitLevel);
            exitButton.Tapped += new EventHandler<EventArgs>(exitButton_Tapped);
            MenuButtons.Add(exitButton);                       
        }

        public override void Activate(bool instancePreserved)
        {
            base.Activate(instancePreserved);
            if (!instancePreserved)
            {            
                fanfareSoundID = audioPolicy.LoadSound("Matches_fail");                
                // The failure sound's own length is used as the fanfare duration.
                fanfareDuration = audioPolicy.GetSoundDuration(fanfareSoundID);                      
            }                     
        }


        void hintButton_Tapped(object sender, EventArgs e)
        {
            // The stored day of year is compared with today's. For example, with hintUsed = 120
            // and today = 121, the hint is granted and hintUsed becomes 121, so a second request
            // that day needs the purchase.
            if (purchaseManager.GetProductPurchaseStatus("unlimitedhints") == PurchaseManagement.PurchaseStatus.Owned || scorelist.hintUsed != DateTime.Now.DayOfYear)
            {
                scorelist.hintUsed = DateTime.Now.DayOfYear;
                // Reset(true) is the hinted restart, used whenever a hint is granted, and replay
                // uses false.
                screenParent.Reset(true);                
                ExitScreen();
                return;
            }
            ScreenManager.AddScreen(new PurchaseScreen(purchaseExit, true, PurchaseScreen.PurchaseType.UnlimitedHints), ControllingPlayer);
        }

        void replayButton_Tapped(object sender, EventArgs e)
        {
            screenParent.Reset(false);
            ExitScreen();
        }

        void exitButton_Tapped(object sender, EventArgs e)
        {
            // Returns to the level list of the parent's pack, then clears the hint and restores
            // the song volume.
            LoadingScreen.Load(ScreenManager, false, null, screenParent.packNum,screenParent.levelNum, new LevelSelectionScreen(screenParent.packNum));
            screenParent.setHint(0);
            audioPolicy.SetSongVolume(1.0f, 0.05f);
        }


        protected override void OnCancel()
        {
            screenParent.Reset(false);
            base.OnCancel();
        }

        /// <summary>
        /// Leaving the store and a failed purchase both show the same hint-failed message and keep
        /// the popup open. A successful purchase records today and restarts with the hint, just as
        /// a free hint does.
        /// </summary>
        public void purchaseExit(object sender, PurchaseEventArgs e)
        {
            switch(e.exitReason)
            {
                case PurchaseEventArgs.ExitReason.Exit:
                    SetMessage(Localization.String_Transponder_HintFailed);
                    break;
                case PurchaseEventArgs.ExitReason.PurchaseFailed:
                    SetMessage(Localization.String_Transponder_HintFailed);
                    break;
                case PurchaseEventArgs.ExitReason.PurchaseSucceeded:
                    scorelist.hintUsed = DateTime.Now.DayOfYear;
                    screenParent.Reset(true);
                    ExitScreen();
                    break;
            }
        }        
    }
}
