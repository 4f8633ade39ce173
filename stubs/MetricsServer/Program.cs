// Stand-in for the cloud player table that Metrics reports to (the Azure Mobile Services table
// "player"): a small in-memory HTTP server on loopback. Start: dotnet run -- PORT, then set
// METRICS_SERVER_URL=http://127.0.0.1:PORT for the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace MetricsServer
{
    /// <summary>
    /// POST /tables/player adds a row with a new id; PATCH /tables/player/{id} stores the fields
    /// sent; GET /tables/player/{id} reads it. Each answers the row, an unknown id 404.
    /// </summary>
    public class PlayerTable
    {
        const string Table = "/tables/player";
        HttpListener listener;
        Dictionary<int, JsonObject> rows = new Dictionary<int, JsonObject>();

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception)
                {
                    context.Response.StatusCode = 400;
                }
                context.Response.Close();
            }
        }

        void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            string method = request.HttpMethod;
            int id = 0;
            JsonObject row;
            if (path == Table && method == "POST")
            {
                id = rows.Count + 1;
                // A new row is answered with the default status 200 here, while Azure Mobile
                // Services answers an insert with 201 Created.
                rows[id] = new JsonObject { ["id"] = id };
            }
            else if (path.StartsWith(Table + "/") && (method == "GET" || method == "PATCH"))
            {
                int.TryParse(path.Substring(Table.Length + 1), out id);
            }
            if (!rows.TryGetValue(id, out row))
            {
                response.StatusCode = 404;
                return;
            }
            if (method != "GET")
            {
                string body = new StreamReader(request.InputStream).ReadToEnd();
                foreach (KeyValuePair<string, JsonNode> field in JsonNode.Parse(body).AsObject())
                {
                    if (field.Key != "id")
                    {
                        row[field.Key] = field.Value?.DeepClone();
                    }
                }
            }
            byte[] answer = Encoding.UTF8.GetBytes(row.ToJsonString());
            response.ContentType = "application/json";
            response.OutputStream.Write(answer, 0, answer.Length);
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            new PlayerTable().Start(int.Parse(args[0]));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
