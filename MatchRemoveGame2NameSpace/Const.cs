/*
 * Declares contracts only, with no behaviour: a level handler that loads and saves levels and
 * records scores and play time by pack and level number, a delegate signature for web request
 * callbacks, and an audio policy that loads sounds and songs from strings into int ids that its
 * play, duration and instance calls then take.
 */
using System;
using System.Collections.Generic;

namespace MatchRemoveGame2NameSpace
{
    public interface ILevelHandler
    {
        List<MatchRemoveGame2NameSpace.Screens.GamePlayScreen.PackInfo> packData();
        List<MatchRemoveGame2NameSpace.Screens.GamePlayScreen.LevelInfo> levelNames(int pack);
        MatchRemoveGame2NameSpace.Screens.GamePlayScreen.Level loadLevel(int pack, int level);
        void saveLevel(int packNum, int levelNum, MatchRemoveGame2NameSpace.Screens.GamePlayScreen.Level levelData);
        List<int> packScores(int packNum);
        String packName(int packNum);
        int setScore(int packNum, int levelNum, int score);
        void updateHighscores(int packNum, int levelNum, int score);
        LevelScoreList getScoreList();
        int addPlayTime(int packNum, int levelNum);
        void clearScores();
        void setFBstatus(int status);
        void setSoundsOn(bool soundsOn);
    }

    public delegate void WebRequestHandler(object sender, WebEventArgs e);

    interface IAudioPolicy
        {
            bool GetSoundState();

            void SetSoundState(bool state);

            int LoadSound(string soundContent);

            int LoadSong(string songContent);

            /// <summary>
            /// Callers that pass only id, volume and pan get allowQueue false and mustPlayNow true
            /// from the optional parameters.
            /// </summary>
            void PlaySound(int soundID, float volume, float pan, bool allowQueue = false, bool mustPlayNow = true);

            void PlaySong(int songID, bool repeating, bool restart);

            void SetSongVolume(float volume, float fadeStep);

            int GetSoundDuration(int soundID);

            float GetSongVolume();

            /// <summary>
            /// Returns an XNA instance for an id from LoadSound, and DisposeSoundInstance is the
            /// matching call that takes such an instance back.
            /// </summary>
            Microsoft.Xna.Framework.Audio.SoundEffectInstance CreateSoundInstance(int soundID);

            void DisposeSoundInstance(Microsoft.Xna.Framework.Audio.SoundEffectInstance soundInstance);

            void ResumeMediaPlayerSettings();

            void SetMediaPlayerMode();
        }
}
