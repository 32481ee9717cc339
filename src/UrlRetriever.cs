/*
 * Fetches web pages with plain HTTP GET requests. ScrapePage reads the whole body into a
 * SlimResponse along with its status and length, and CheckEm returns only the status code. Both
 * methods overwrite the same request and response fields on every call.
 */
using System.Linq;

namespace ReputationMinder
{
    /// <summary>
    /// Grabs a page from the network.
    /// </summary>
    public class UrlRetriever
    {
        /// <summary>
        /// Checks the status code.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        public System.Net.HttpStatusCode CheckEm(string url)
        {
            request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            request.UserAgent = "Request Test";
            request.Method = "GET";
            // GetResponse throws WebException for error statuses, so this return is reached only
            // for responses it accepts.
            using (response = (System.Net.HttpWebResponse)request.GetResponse())
            {
                return response.StatusCode;
            }
        }

        /// <summary>
        /// Scrapes the page.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        public ReputationMinder.SlimResponse ScrapePage(string url)
        {
            request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            request.UserAgent = "NCSA_Mosaic/2.0 (Windows 3.1)";
            request.Method = "GET";
            SlimResponse yourResponse = new SlimResponse();
            using (response = (System.Net.HttpWebResponse)request.GetResponse())
            {
                // HttpWebResponse reports -1 here when the response has no Content-Length header.
                yourResponse.ContentLength = response.ContentLength;
                yourResponse.StatusCode = response.StatusCode;
                using (System.IO.Stream responseStream = response.GetResponseStream())
                using (System.IO.StreamReader reader = new System.IO.StreamReader(responseStream))
                {
                    // ReadToEnd loads the entire body into memory as one string.
                    yourResponse.Content = reader.ReadToEnd();
                }
            }

            return yourResponse;
        }

        /// <summary>
        /// These fields keep only the latest call's objects, and the response is already disposed
        /// once its using block ends.
        /// </summary>
        private System.Net.HttpWebRequest request;
        private System.Net.HttpWebResponse response;
    }
}
