using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace MatchRemoveGame2NameSpace
{
    /// <summary>
    /// Sounds come from Content/sounds/NAME.wav, music from Content/music/NAME.ogg. Ids start at 1,
    /// because callers take 0 as "no sound". Each frame it steps the music fade and plays the next
    /// queued sound once the sounds before it have ended.
    /// </summary>
    class AudioPolicy : GameComponent, IAudioPolicy
    {
        ILevelHandler levelHandler;
        bool soundOn;
        Dictionary<string, int> ids = new Dictionary<string, int>();
        List<SoundEffect> sounds = new List<SoundEffect> { null };
        List<Song> songs = new List<Song> { null };
        /// <summary>
        /// When each sound's last play ends, and when the last of all ends (Environment.TickCount64).
        /// </summary>
        List<long> soundEnds = new List<long> { 0 };
        long allEnd;
        Queue<(int id, float volume, float pan)> queue = new Queue<(int, float, float)>();
        float songVolume = 1f, targetVolume = 1f, fadeStep;
        bool gameMode;
        float playerVolume;
        bool playerMuted;

        public AudioPolicy(Game game, ILevelHandler levelHandler) : base(game)
        {
            this.levelHandler = levelHandler;
            soundOn = levelHandler.getScoreList().soundsOn;
            SetMediaPlayerMode();
        }

        public bool GetSoundState()
        {
            return soundOn;
        }

        /// <summary>
        /// Switches sound effects and music together and stores the setting with the scores.
        /// </summary>
        public void SetSoundState(bool state)
        {
            soundOn = state;
            MediaPlayer.IsMuted = !state;
            levelHandler.setSoundsOn(state);
        }

        public int LoadSound(string soundContent)
        {
            string path = "Content/sounds/" + soundContent + ".wav";
            int id;
            if (!ids.TryGetValue(path, out id))
            {
                using (Stream stream = TitleContainer.OpenStream(path))
                    sounds.Add(SoundEffect.FromStream(stream));
                soundEnds.Add(0);
                id = ids[path] = sounds.Count - 1;
            }
            return id;
        }

        public int LoadSong(string songContent)
        {
            string path = "Content/music/" + songContent + ".ogg";
            int id;
            if (!ids.TryGetValue(path, out id))
            {
                // Song.FromUri takes a relative address and opens it from the working directory,
                // so the path is made relative to it from the program's own folder.
                string file = Path.GetRelativePath(Environment.CurrentDirectory, Path.Combine(AppContext.BaseDirectory, path));
                songs.Add(Song.FromUri(songContent, new Uri(file, UriKind.Relative)));
                id = ids[path] = songs.Count - 1;
            }
            return id;
        }

        /// <summary>
        /// mustPlayNow plays at once; allowQueue waits until every sound playing has ended;
        /// otherwise the sound is dropped while the same sound is still playing.
        /// </summary>
        public void PlaySound(int soundID, float volume, float pan, bool allowQueue, bool mustPlayNow)
        {
            if (!soundOn)
                return;
            long now = Environment.TickCount64;
            if (mustPlayNow || (allowQueue ? now >= allEnd && queue.Count == 0 : now >= soundEnds[soundID]))
                Play(soundID, volume, pan);
            else if (allowQueue)
                queue.Enqueue((soundID, volume, pan));
        }

        void Play(int soundID, float volume, float pan)
        {
            sounds[soundID].Play(volume, 0f, pan);
            soundEnds[soundID] = Environment.TickCount64 + GetSoundDuration(soundID);
            allEnd = Math.Max(allEnd, soundEnds[soundID]);
        }

        /// <summary>
        /// The song already playing is left alone unless restart is set.
        /// </summary>
        public void PlaySong(int songID, bool repeating, bool restart)
        {
            if (!restart && MediaPlayer.State == MediaState.Playing && MediaPlayer.Queue.ActiveSong == songs[songID])
                return;
            MediaPlayer.IsRepeating = repeating;
            MediaPlayer.Play(songs[songID]);
        }

        /// <summary>
        /// Fades the music toward volume by fadeStep a frame.
        /// </summary>
        public void SetSongVolume(float volume, float fadeStep)
        {
            targetVolume = volume;
            this.fadeStep = fadeStep;
        }

        public float GetSongVolume()
        {
            return songVolume;
        }

        public int GetSoundDuration(int soundID)
        {
            return (int)sounds[soundID].Duration.TotalMilliseconds;
        }

        public SoundEffectInstance CreateSoundInstance(int soundID)
        {
            return sounds[soundID].CreateInstance();
        }

        public void DisposeSoundInstance(SoundEffectInstance soundInstance)
        {
            soundInstance.Dispose();
        }

        /// <summary>
        /// Gives the media player back the volume and mute it had before SetMediaPlayerMode.
        /// </summary>
        public void ResumeMediaPlayerSettings()
        {
            if (!gameMode)
                return;
            gameMode = false;
            MediaPlayer.Volume = playerVolume;
            MediaPlayer.IsMuted = playerMuted;
        }

        /// <summary>
        /// Keeps the player's own volume and mute, then sets the game's.
        /// </summary>
        public void SetMediaPlayerMode()
        {
            if (gameMode)
                return;
            gameMode = true;
            playerVolume = MediaPlayer.Volume;
            playerMuted = MediaPlayer.IsMuted;
            MediaPlayer.Volume = songVolume;
            MediaPlayer.IsMuted = !soundOn;
        }

        public override void Update(GameTime gameTime)
        {
            if (songVolume != targetVolume)
            {
                songVolume = MathHelper.Clamp(targetVolume, songVolume - fadeStep, songVolume + fadeStep);
                MediaPlayer.Volume = songVolume;
            }
            if (queue.Count > 0 && Environment.TickCount64 >= allEnd)
            {
                var next = queue.Dequeue();
                if (soundOn)
                    Play(next.id, next.volume, next.pan);
            }
        }
    }
}
