/*
 * Sends an HTTP request with a UTF-8 body asynchronously and reports exceptions through events.
 * ProcessRequest sets up the request and starts getting the request stream.
 * GetRequestStreamCallback runs later on the async callback: it writes the body, closes the stream
 * and starts fetching the response through GetResponseCallback. WebEventArgs carries a result
 * string and an exception to handlers, and on failure the result is the exception's message.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace MatchRemoveGame2NameSpace
{
    public class WebEventArgs : EventArgs
    {
        /// <summary>
        /// Text handed to handlers; when RequestFailed is raised from this class it holds the
        /// exception's message.
        /// </summary>
        public string result;
        public Exception error;

        public WebEventArgs(string r, Exception e)
        {
            result = r;
            error = e;
        }
    }

    internal partial class CommonWebRequest
    {
        public event WebRequestHandler RequestSuccessful;
        public event WebRequestHandler RequestFailed;

        /// <summary>
        /// Returns once the stream request is started, so failures after that point reach
        /// RequestFailed from the async callback thread, not from this call.
        /// </summary>
        public void ProcessRequest(string uri, string post_data, string method)
        {
            try
            {
                var request = (HttpWebRequest)HttpWebRequest.Create(uri);
                request.Method = method;
                byte[] postData = Encoding.UTF8.GetBytes(post_data);
                request.Headers = new WebHeaderCollection();
                // Uses the encoded byte count rather than the string length, so "é" counts as 2
                // bytes, not 1.
                request.ContentLength = postData.Length;
                request.Headers["X-ZUMO-APPLICATION"] = "YOUR_APPLICATION_KEY";
                request.Accept = "application/json";
                // Errors thrown before this call raise RequestFailed here.
                request.BeginGetRequestStream((ar) => GetRequestStreamCallback(ar, postData), request);
            }
            catch (Exception e)
            {
                if (RequestFailed != null)
                {
                    RequestFailed(this, new WebEventArgs(e.Message, e));
                }
            }
        }


        /// <summary>
        /// The body bytes come through the lambda in ProcessRequest, because AsyncState already
        /// carries the request object.
        /// </summary>
        private void GetRequestStreamCallback(IAsyncResult asynchronousResult, byte[] postData)
        {
            try
            {
                var request = (HttpWebRequest)asynchronousResult.AsyncState;
                Stream postStream = request.EndGetRequestStream(asynchronousResult);
                // The stream is closed before BeginGetResponse so the body is complete when the
                // response is requested.
                postStream.Write(postData, 0, postData.Length);
                postStream.Close();
                request.ContentType = "application/json";
                request.BeginGetResponse(new AsyncCallback(GetResponseCallback), request);
            }
            catch (Exception e)
            {
                if (RequestFailed != null)
                {
                    RequestFailed(this, new WebEventArgs(e.Message, e));
                }

            }
        }
    }
}
