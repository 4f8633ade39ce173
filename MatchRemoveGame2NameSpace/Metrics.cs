/*
 * Keeps a player record on a metrics server in step with the local play count. GeneratePlayerID
 * and UpdateGameData queue their work on the thread pool. An update reads the player ID stored in
 * the activity's private preferences. If none is stored, it first creates a player with POST, and
 * that success handler stores the returned id and queues the update again. The update sends the
 * total played count with PATCH to the player's URL, and its response and all failures are
 * ignored.
 */
using System;
using System.Text;
using System.IO; 
using Android.App;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace MatchRemoveGame2NameSpace
{
    public class Metrics
    {
        /// <summary>
        /// Must be an Activity, because WritePlayerID and ReadPlayerID cast it to one.
        /// </summary>
        private object _context;
        public ILevelHandler _levelHandler;

        public Metrics(Object context, ILevelHandler levelHandler)
        {
            _context = context;
            _levelHandler = levelHandler;
        }

        public void GeneratePlayerID()
        {
            // Runs the request setup off the calling thread.
            System.Threading.ThreadPool.QueueUserWorkItem(o => Azure_DoGeneratePlayerID());
        }

        public void UpdateGameData()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(o => Azure_DoUpdateGameData());
        }

        private void Azure_DoGeneratePlayerID()
        {
            var request = new CommonWebRequest();
            // The METRICS_SERVER_URL environment variable overrides the default base address.
            string url = (Environment.GetEnvironmentVariable("METRICS_SERVER_URL") ?? "https://game-metrics.example") + "/tables/player";
            string post_data = "{\"name\":\"player\", \"playtimes\": 0, \"platform\":\"Android\"}";
            request.RequestSuccessful += new WebRequestHandler(Createplayer_RequestSuccessful);
            request.RequestFailed += new WebRequestHandler(Createplayer_RequestFailed);
            request.ProcessRequest(url, post_data, "POST");
        }

        public void Azure_DoUpdateGameData()
        {
            // 0 is the default that ReadPlayerID returns when no ID has been stored.
            int playerID = ReadPlayerID();

            if (playerID != 0)
            {
                var request = new CommonWebRequest();
                string url = (Environment.GetEnvironmentVariable("METRICS_SERVER_URL") ?? "https://game-metrics.example") + "/tables/player/" + playerID.ToString();
                // The body is built by concatenation, so a totalPlayed of 12 sends {"playtimes":
                // 12}.
                string post_data = "{\"playtimes\": " + _levelHandler.getScoreList().totalPlayed.ToString() + "}";
                request.RequestSuccessful += new WebRequestHandler(Updateplayer_RequestSuccessful);
                request.RequestFailed += new WebRequestHandler(Updateplayer_RequestFailed);
                request.ProcessRequest(url, post_data, "PATCH");
            }
            else
            {
                // If player creation fails, no update follows, because the failure handler does
                // nothing.
                GeneratePlayerID();
            }
        }

        private void Createplayer_RequestSuccessful(object sender, WebEventArgs e)
        {
            var playerId = 0;
            using (Stream s = new MemoryStream(Encoding.UTF8.GetBytes(e.result)))
            using (var sr = new StreamReader(s))
            {
                var content = sr.ReadToEnd();
                sr.Close();

                try
                {

                    JObject o = JObject.Parse(content);
                    // If the reply isn't valid JSON or id can't convert to int, the exception is
                    // swallowed, playerId stays 0, and nothing is stored.
                    playerId = (int)o["id"];
                    WritePlayerID(playerId);
                }
                catch (Exception)
                {
                }
            }
            if (playerId != 0)
            {
                // Queues the update again, which now finds the stored ID and sends the PATCH.
                UpdateGameData();
            }
        }

        private void Createplayer_RequestFailed(object sender, WebEventArgs e)
        {
        }

        private void Updateplayer_RequestSuccessful(object sender, WebEventArgs e)
        {
        }

        private void Updateplayer_RequestFailed(object sender, WebEventArgs e)
        {
        }

        private void WritePlayerID(int playerID)
        {
            Android.Content.ISharedPreferences preferences = ((Activity)_context).GetPreferences(Android.Content.FileCreationMode.Private);
            Android.Content.ISharedPreferencesEditor editor = preferences.Edit();
            editor.PutInt("azure_metrics_id", playerID);
            // Commit writes synchronously, so the ID is stored before this method returns.
            editor.Commit();
        }

        private int ReadPlayerID()
        {
            Android.Content.ISharedPreferences preferences = ((Activity)_context).GetPreferences(Android.Content.FileCreationMode.Private);
            return preferences.GetInt("azure_metrics_id", 0);
        }
    }
}
