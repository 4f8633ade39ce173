/*
 * Popup shown after a level is cleared. The constructor stacks three buttons, each 90 pixels below
 * the last: next level (or next pack), replay, and exit. Activate loads one LED sound per earned
 * point up to three, then scans the pack's scores to choose an award popup for a completed pack.
 * The button handlers either reset the parent gameplay screen or move on through LoadingScreen,
 * restoring song volume and clearing the hint first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MatchRemoveGame2NameSpace.Screens
{
    class LevelClearedScreen : PhonePopupScreen
    {
        int currentLevel;        
        int currentPack;

        int currentScore;
        int currentPoints;
        int highscore;
         
        /// <summary>
        /// Fetched from game services in the constructor and used again by Activate for the pack
        /// scores.
        /// </summary>
        ILevelHandler levelHandler;

        /// <summary>
        /// The buttons sit at y = 450, 540 and 630.
        /// </summary>
        public LevelClearedScreen(GameplayScreen screen, int level, int pack, int score, int bonusPoints, int highScore)
            : base(screen, pack, level, score, "level_cleared", Localization.String_Transponder_Cleared, new Color(1, 216, 19))
        {
            int dy = 90;
            int y = dy;
            
            levelHandler = screen.ScreenManager.Game.Services.GetService(typeof(ILevelHandler)) as ILevelHandler;
            List<GamePlayScreen.LevelInfo> levelInfo = levelHandler.levelNames(pack);
            highscore = highScore;

            currentPack = pack;
            currentLevel = level;        
            currentScore = score;
            currentPoints = bonusPoints;           

            // A level number below the pack's level count offers the next level. For example,
            // clearing level 20 of a 20-level pack shows the pack button instead, which leads to
            // pack selection.
            if (level < levelInfo.Count)
            {
                LabelButton nextButton = new LabelButton(new Vector2(105f, 450f), Localization.String_Button_NextLevel.ToUpper());
                nextButton.Tapped += new EventHandler<EventArgs>(nextButton_Tapped);
                MenuButtons.Add(nextButton);
            }
            else
            {
                LabelButton nextButton = new LabelButton(new Vector2(105f, 450f), Localization.String_Button_NextPack.ToUpper());
                nextButton.Tapped += new EventHandler<EventArgs>(packButton_Tapped);
                MenuButtons.Add(nextButton);
            }

            LabelButton replayButton = new LabelButton(new Vector2(105f, 450 + y), Localization.String_Button_Replay.ToUpper());
            replayButton.Tapped += new EventHandler<EventArgs>(replayButton_Tapped);
            MenuButtons.Add(replayButton);

            y += dy;

            LabelButton exitButton = new LabelButton(new Vector2(105f, 450 + y), Localization.String_Button_ExitLevel.ToUpper());  
            exitButton.Tapped +=new EventHandler<EventArgs>(exitButton_Tapped);
            MenuButtons.Add(exitButton);
        }

        public override void Activate(bool instancePreserved)
        {
            base.Activate(instancePreserved);
            if (!instancePreserved)
            {
                // Zero is set here, so no fanfare duration is counted from this screen.
                fanfareDuration = 0;


                // load led light sounds
                ledSoundID = audioPolicy.LoadSound("Matches_led");                
                led1Duration = 685;
                // A score above 1 adds the second LED sound, and a score above 2 adds the third,
                // which has a longer duration.
                if (this.currentScore > 1)
                {
                    led2SoundID = audioPolicy.LoadSound("Matches_led_2nd");                    
                    led2Duration = 685;
                }
                if (this.currentScore > 2)
                {
                    led3SoundID = audioPolicy.LoadSound("Matches_led_3rd");
                    led3Duration = 1371;
                }

                // The pack check runs only when this score equals the high score, or when a 3 is
                // scored on a level that already has a positive high score.
                List<int> scores = levelHandler.packScores(currentPack);
                bool bAllcompleted = true;
                bool b3starscompleted = true;
                if (highscore == currentScore || (highscore > 0 && currentScore == 3))
                {
                    // The first 20 pack scores are checked. A score below 1 stops the scan and
                    // clears both flags; a score below 3 clears only the all-three flag.
                    for (int i = 0; i < 20; i++)
                    {
                        if (scores[i] < 1)
                        {
                            bAllcompleted = false;
                            b3starscompleted = false;
                            break;
                        }
                        if (scores[i] < 3)
                            b3starscompleted = false;
                    }
                    if (bAllcompleted && highscore == currentScore) // complete the pack with new max.
                        awardPopup = 10 + currentPack;

                    // When both conditions hold, this assignment replaces the earlier one. For
                    // example, in pack 2 with every level at 3 and this score of 3 equal to the
                    // high score, awardPopup goes from 12 to 22.
                    if (b3starscompleted && highscore > 0 && currentScore == 3)  // complete the pack with all pack 3star.
                        awardPopup = 20 + currentPack;
                }
            }
        }

        void replayButton_Tapped(object sender, EventArgs e)
        {            
            // Reset(false) is the plain restart, not the hinted one, and exiting then reveals the
            // same gameplay screen again.
            screenParent.Reset(false);          
            ExitScreen();        
        }

        void exitButton_Tapped(object sender, EventArgs e)
        {                    
            audioPolicy.SetSongVolume(1.0f, 0.05f);
            screenParent.setHint(0);
            // Returns to the level list for the current pack, having restored full song volume and
            // cleared the hint.
            LoadingScreen.Load(ScreenManager, false, PlayerIndex.One, currentPack, 0, new LevelSelectionScreen(currentPack));
        }

        void nextButton_Tapped(object sender, EventArgs e)
        {           
            audioPolicy.SetSongVolume(1.0f, 0.05f);
            screenParent.setHint(0);
            // Loads a fresh gameplay screen for currentLevel + 1 in the same pack.
            LoadingScreen.Load(ScreenManager, true, PlayerIndex.One, currentPack, currentLevel + 1, new GameplayScreen(currentPack, currentLevel + 1));
        }

        void packButton_Tapped(object sender, EventArgs e)
        {            
            audioPolicy.SetSongVolume(1.0f, 0.05f);
            screenParent.setHint(0);
            LoadingScreen.Load(ScreenManager, false, PlayerIndex.One, 0, 0, new LevelPackSelectionScreen());
        }
       
        /// <summary>
        /// Back behaves like replay, resetting the level before the popup closes.
        /// </summary>
        protected override void OnCancel()
        {           
            screenParent.Reset(false);
            base.OnCancel();
        }
    }
}
