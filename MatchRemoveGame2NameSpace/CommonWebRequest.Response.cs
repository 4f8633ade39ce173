/*
 * Finishes an asynchronous HTTP request on its callback, turning the response body or any
 * exception into at most one of the two events.
 */
using System;
using System.IO;
using System.Net;

namespace MatchRemoveGame2NameSpace
{
    internal partial class CommonWebRequest
    {
        /// <summary>
        /// Ends the response and raises RequestSuccessful with its body, or RequestFailed with the
        /// error (an HTTP error status included).
        /// </summary>
        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            string result;
            try
            {
                // The state passed with the request must be the HttpWebRequest; any other object
                // fails this cast and is reported as a failure.
                var request = (HttpWebRequest)asynchronousResult.AsyncState;
                using (WebResponse response = request.EndGetResponse(asynchronousResult))
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    result = reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                if (RequestFailed != null)
                {
                    RequestFailed(this, new WebEventArgs(e.Message, e));
                }
                // Returning here keeps a failed request from also raising RequestSuccessful.
                return;
            }
            if (RequestSuccessful != null)
            {
                RequestSuccessful(this, new WebEventArgs(result, null));
            }
        }
    }
}
