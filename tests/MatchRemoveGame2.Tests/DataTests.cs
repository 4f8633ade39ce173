/*
 * Tests the game's stored data through the shared game fixture: scores and settings saved to
 * highscores.xml in isolated storage, recovery from a corrupt file, score and play-count rules,
 * saved and editor level files, play-count reports to a metrics table, the sound switch and the
 * localized texts. The tests use the fixture's ILevelHandler, whose state other tests share, so
 * score tests clear it when they finish. Wherever a check must see what reached disk, it builds a
 * new LevelHandler and reads the file again. Metrics tests point METRICS_SERVER_URL at a local
 * server only while UsingServer runs. Their results are polled with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using MatchRemoveGame2NameSpace;
using MatchRemoveGame2NameSpace.Screens.GamePlayScreen;
using Xunit;

namespace MatchRemoveGame2.Tests
{
    /// <summary>
    /// Scores and settings in isolated storage, own levels, the play-count metrics, the sound switch
    /// and the localized texts.
    /// </summary>
    [Collection("Game")]
    public class DataTests
    {
        /// <summary>
        /// Its preferences ("MetricsActivity.prefs") are apart from the game's Activity1 store.
        /// </summary>
        class MetricsActivity : Android.App.Activity
        {
        }

        /// <summary>
        /// The preference key holding the player row id that Metrics got from the table; StoredId
        /// reads it back, and 0 means none is stored.
        /// </summary>
        const string PlayerKey = "azure_metrics_id";
        readonly GameFixture fixture;
        readonly ILevelHandler handler;
        /// <summary>
        /// The same user store the game writes to, so tests can plant, corrupt and delete its files
        /// directly.
        /// </summary>
        readonly IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();

        public DataTests(GameFixture fixture)
        {
            this.fixture = fixture;
            // A shared service, so score changes made here are visible to every other test in the
            // collection.
            handler = fixture.Service<ILevelHandler>();
        }

        static LevelScore Entry(LevelScoreList list, int pack, int level)
        {
            // Single throws when the pack and level pair is missing or listed twice, so each
            // lookup also checks that the list holds exactly one entry for it.
            return list.scores.Single(s => s.pack == pack && s.level == level);
        }

        [Fact]
        public void ScoresAndSettingsAreKeptInHighscoresFile()
        {
            handler.clearScores();
            handler.setScore(2, 3, 70);
            handler.setSoundsOn(false);

            // A new LevelHandler reads highscores.xml again, so these values are the ones written
            // to disk, not the ones held in memory.
            LevelScoreList kept = new LevelHandler().getScoreList();
            Assert.Equal(70, Entry(kept, 2, 3).score);
            Assert.Equal(1, kept.unlockedLevels);
            Assert.False(kept.soundsOn);

            // Clearing resets the scores and the unlock count, turns sound back on, and is written
            // to the file as well.
            handler.clearScores();
            LevelScoreList cleared = new LevelHandler().getScoreList();
            Assert.Equal(0, Entry(cleared, 2, 3).score);
            Assert.Equal(0, cleared.unlockedLevels);
            Assert.True(cleared.soundsOn);
        }

        [Fact]
        public void UnreadableFileGivesFreshListAndRewritesIt()
        {
            handler.setScore(1, 1, 40);
            // Replaces the file holding the score of 40 with text that is not XML, so a valid list
            // can only come from rebuilding.
            using (StreamWriter writer = new StreamWriter(store.CreateFile("highscores.xml")))
                writer.Write("not xml <<<");

            LevelScoreList fresh = new LevelHandler().getScoreList();
            // 120 zeroed entries ending at pack 6, level 20, which fits six packs of twenty levels
            // kept in order.
            Assert.Equal(120, fresh.scores.Count);
            Assert.All(fresh.scores, s => Assert.Equal(0, s.score));
            Assert.Equal(Entry(fresh, 6, 20), fresh.scores.Last());
            Assert.True(fresh.soundsOn);
            // Two separate reads giving the same playerid shows that the rebuilt list was written
            // back, not rebuilt on every read.
            Assert.Equal(fresh.playerid, new LevelHandler().getScoreList().playerid);
            handler.clearScores();
        }

        [Fact]
        public void SetScoreKeepsOnlyHigherScoresAndCountsUnlocks()
        {
            handler.clearScores();
            LevelScoreList list = handler.getScoreList();

            // setScore returns the gain: 0 to 50 gives 50, 50 to 80 gives 30, a lower 60 gives 0
            // and is not stored, and pack 9 does not exist, so it also gives 0.
            Assert.Equal(50, handler.setScore(3, 4, 50));
            Assert.Equal(1, list.unlockedLevels);
            Assert.Equal(30, handler.setScore(3, 4, 80));
            Assert.Equal(0, handler.setScore(3, 4, 60));
            Assert.Equal(0, handler.setScore(9, 1, 60));
            Assert.Equal(80, Entry(list, 3, 4).score);
            // Raising the score of a level that already has one unlocks nothing new, so the count
            // stays 1.
            Assert.Equal(1, list.unlockedLevels);
            // Level 4 shows up at index 3, so packScores lists levels starting from level 1 at
            // index 0.
            Assert.Equal(new List<int> { 0, 0, 0, 80 }, handler.packScores(3).Take(4));
            handler.clearScores();
        }

        [Fact]
        public void AddPlayTimeCountsKnownLevelsOnly()
        {
            handler.clearScores();
            LevelScoreList list = handler.getScoreList();

            // addPlayTime returns the running total: 1, then 2 for the known level, and 0 for pack
            // 7, which leaves the total at 2.
            Assert.Equal(1, handler.addPlayTime(4, 20));
            Assert.Equal(2, handler.addPlayTime(4, 20));
            Assert.Equal(0, handler.addPlayTime(7, 1));
            Assert.Equal(2, list.totalPlayed);
            handler.clearScores();
        }

        [Fact]
        public void SavedCopyOfLevelIsLoadedBeforeBundledOne()
        {
            Level bundled = handler.loadLevel(1, 2);
            Assert.NotEmpty(bundled.matches);
            // 777 only marks the copy, so the test can tell whether the saved file or the bundled
            // level was loaded.
            bundled.goldTarget = 777;
            try
            {
                handler.saveLevel(1, 2, bundled);
                Level saved = handler.loadLevel(1, 2);
                Assert.Equal(777, saved.goldTarget);
                Assert.Equal(bundled.matches.Count, saved.matches.Count);
            }
            finally
            {
                // Deleting the saved copy brings back the bundled level, which the final assertion
                // checks.
                store.DeleteFile("pack_1_level_2.xml");
            }
            Assert.NotEqual(777, handler.loadLevel(1, 2).goldTarget);
        }

        [Fact]
        public void OwnLevelsAreListedInPackZeroAndNextNumberFollowsHighest()
        {
            LevelHandler levels = (LevelHandler)handler;
            Assert.Empty(levels.levelNames(0));
            // With no own levels the next editor number is 1.
            Assert.Equal(1, levels.getUnusedEditorLevelNumber());
            string[] files = { "level_7.xml", "level_2.xml" };
            try
            {
                foreach (string file in files)
                    store.CreateFile(file).Dispose();

                // Both sides are sorted, so the order in which levelNames lists the files does not
                // matter.
                Assert.Equal(files.OrderBy(f => f), levels.levelNames(0).Select(l => l.name).OrderBy(f => f));
                // With level_2 and level_7 present, the next number is 8, one above the highest,
                // not the first free number, 3.
                Assert.Equal(8, levels.getUnusedEditorLevelNumber());
            }
            finally
            {
                foreach (string file in files)
                    store.DeleteFile(file);
            }
        }

        [Fact]
        public void PlayCountCreatesPlayerOnceThenOnlyPatches()
        {
            MetricsServer.PlayerTable table = new MetricsServer.PlayerTable();
            int port = GameFixture.FreePort();
            table.Start(port);
            string server = "http://127.0.0.1:" + port + "/tables/player/";
            MetricsActivity activity = new MetricsActivity();
            UsingServer("http://127.0.0.1:" + port, table.Stop, () =>
            {
                handler.clearScores();
                Metrics metrics = new Metrics(activity, handler);
                handler.addPlayTime(1, 1);
                metrics.UpdateGameData();
                // Row 1 is the first id the table hands out, so this row proves that the first
                // report created the player and that the id was stored.
                Assert.True(WaitFor(() => Get(server + "1")?.Contains("\"playtimes\":1") == true));
                Assert.Equal(1, StoredId(activity));

                handler.addPlayTime(1, 1);
                metrics.UpdateGameData();
                Assert.True(WaitFor(() => Get(server + "1")?.Contains("\"playtimes\":2") == true));
                // No row 2 means the second report patched row 1 and did not create a second
                // player.
                Assert.Null(Get(server + "2"));
                Assert.Equal(1, StoredId(activity));
            });
            handler.clearScores();
        }

        [Theory]
        [InlineData(0)]
        [InlineData(5)]
        public void ErrorAnswerLeavesStoredIdAlone(int storedId)
        {
            int port = GameFixture.FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            int answered = 0;
            // This listener answers every request with 500, but its body still carries an id, so
            // the test can see whether an error reply's id gets stored.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerResponse response = listener.GetContext().Response;
                        response.StatusCode = 500;
                        byte[] body = System.Text.Encoding.UTF8.GetBytes("{\"id\": 7}");
                        response.OutputStream.Write(body, 0, body.Length);
                        response.Close();
                        Interlocked.Increment(ref answered);
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            MetricsActivity activity = new MetricsActivity();
            UsingServer("http://127.0.0.1:" + port, listener.Close, () =>
            {
                // Stored before Metrics is built: 0 is what GetInt returns when no id is kept, and
                // 5 is an id already kept.
                activity.GetPreferences(Android.Content.FileCreationMode.Private).Edit().PutInt(PlayerKey, storedId).Commit();
                new Metrics(activity, handler).UpdateGameData();
                Assert.True(WaitFor(() => answered > 0));
                // The wait lets any further request arrive, so answered being 1 shows that nothing
                // was retried within that time.
                Thread.Sleep(300);
                Assert.Equal(1, answered);
                // Neither the failed reply nor its id 7 may replace what was stored.
                Assert.Equal(storedId, StoredId(activity));
            });
        }

        [Fact]
        public void SoundSwitchPersistsAndSilencesPlaySound()
        {
            IAudioPolicy audio = fixture.Service<IAudioPolicy>();
            int id = audio.LoadSound("Matches_rocker_switch");
            // Private per-sound end times, indexed by the id LoadSound returned; a sound that
            // really plays moves its entry later.
            List<long> soundEnds = (List<long>)typeof(AudioPolicy).GetField("soundEnds", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(audio);
            try
            {
                audio.SetSoundState(false);
                Assert.False(new LevelHandler().getScoreList().soundsOn);
                // A new AudioPolicy over a new LevelHandler reads the switch back from the saved
                // file.
                Assert.False(new AudioPolicy(fixture.Game, new LevelHandler()).GetSoundState());
                long before = soundEnds[id];
                audio.PlaySound(id, 1f, 0f);
                // An unchanged end time means that PlaySound did nothing while sound was off.
                Assert.Equal(before, soundEnds[id]);
            }
            finally
            {
                // Sound is turned back on even if an assertion fails, since the setting is saved
                // and shared with later tests.
                audio.SetSoundState(true);
            }
            Assert.True(new LevelHandler().getScoreList().soundsOn);
            long ended = soundEnds[id];
            audio.PlaySound(id, 1f, 0f);
            Assert.True(soundEnds[id] > ended);
        }

        [Fact]
        public void EveryLocalizedPropertyReturnsText()
        {
            // All static non-public string properties of Localization, each one a text lookup.
            PropertyInfo[] texts = typeof(Localization).GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(p => p.PropertyType == typeof(string)).ToArray();
            // The fixed count makes adding or removing a text fail this test until the number is
            // updated.
            Assert.Equal(123, texts.Length);
            // The property name is passed as the failure message, so a blank text is reported by
            // its name.
            Assert.All(texts, p => Assert.False(string.IsNullOrWhiteSpace((string)p.GetValue(null)), p.Name));
        }

        /// <summary>
        /// Points Metrics at the given server for the action, then stops it, points back at the
        /// fixture's and drops the test activity's preferences.
        /// </summary>
        void UsingServer(string address, Action stop, Action action)
        {
            Environment.SetEnvironmentVariable("METRICS_SERVER_URL", address);
            try
            {
                // Deleting the test activity's preferences first means every run starts with no
                // player id stored.
                store.DeleteFile("MetricsActivity.prefs");
                action();
            }
            finally
            {
                stop();
                // Points Metrics back at the fixture's server, so later tests report to it again.
                Environment.SetEnvironmentVariable("METRICS_SERVER_URL", "http://127.0.0.1:" + fixture.Port);
                store.DeleteFile("MetricsActivity.prefs");
            }
        }

        static int StoredId(Android.App.Activity activity)
        {
            return activity.GetPreferences(Android.Content.FileCreationMode.Private).GetInt(PlayerKey, 0);
        }

        /// <summary>
        /// The row's JSON, or null when the table answers an error.
        /// </summary>
        static string Get(string url)
        {
            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = client.GetAsync(url).Result;
                // .Result blocks until the reply arrives; any status outside 2xx, such as the
                // table's 404, gives null.
                return response.IsSuccessStatusCode ? response.Content.ReadAsStringAsync().Result : null;
            }
        }

        static bool WaitFor(Func<bool> condition)
        {
            // Up to 100 tries 50 ms apart, about five seconds; the last check after the loop is
            // the result.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }
    }
}
