/*
 * Pause popup for a level, built on the popup base with three buttons stacked 90 apart at y 450,
 * 540 and 630. Resume only calls OnCancel. Replay first records a score of 0 for the level and
 * resets the gameplay screen, then calls OnCancel. Exit restores the song volume, clears the hint
 * and loads level selection for the current pack.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace MatchRemoveGame2NameSpace
{
    class PhonePauseScreen : PhonePopupScreen
    {
        public PhonePauseScreen(GameplayScreen screen, int levelPack, int level) : base(screen, levelPack, level, 0, "level_paused", Localization.String_Transponder_Paused, new Color(199, 197, 57))
        {
            int buttonOffset = 90;
            int offset = buttonOffset;

            LabelButton resumeButton = new LabelButton(new Vector2(105, 450), Localization.String_Button_Resume.ToUpper());
            resumeButton.Tapped += new EventHandler<EventArgs>(resumeButton_Tapped);
            MenuButtons.Add(resumeButton);

            LabelButton replayButton = new LabelButton(new Vector2(105, 450 + offset), Localization.String_Button_Replay.ToUpper());
            replayButton.Tapped += new EventHandler<EventArgs>(replayButton_Tapped);
            MenuButtons.Add(replayButton);

            offset += buttonOffset;

            LabelButton exitButton = new LabelButton(new Vector2(105, 450 + offset), Localization.String_Button_ExitLevel.ToUpper());
            exitButton.Tapped += new EventHandler<EventArgs>(exitButton_Tapped);
            MenuButtons.Add(exitButton);
        }
        
        void resumeButton_Tapped(object sender, EventArgs e)
        {
            OnCancel();
        }

        void replayButton_Tapped(object sender, EventArgs e)
        {
            // Score recording and reset happen before OnCancel.
            screenParent.levelHandler.updateHighscores(LevelPack, Level, 0);
            screenParent.Reset(false);
            OnCancel();
        }

        void exitButton_Tapped(object sender, EventArgs e)
        {            
            // Song volume is set back to full before leaving the level.
            audioPolicy.SetSongVolume(1.0f, 0.05f);        
            screenParent.setHint(0);

            LoadingScreen.Load(ScreenManager, false, null, screenParent.packNum, 0, new Screens.LevelSelectionScreen(screenParent.packNum));
        }
    }
}
