/*
 * Check fetches a fixed web page and treats the internet as reachable only when the returned text
 * contains a known marker. Any exception while fetching yields empty text and so counts as
 * offline. ResponceToString returns empty text for statuses outside 200 to 298, and otherwise up
 * to the first 120 characters of the body.
 */
using System.IO;
using System.Net;
using UnityEngine;

namespace drateNex
{
    public static partial class InternetConnectionChecker
    {
        internal static bool Check()
        {
            return SaveGetHtmlFromUri("http://google.com").Contains("schema.org/WebPage");
        }

        private static string SaveGetHtmlFromUri(string resource)
        {
            try
            {
                return GetHtmlFromUri(resource);
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string ResponceToString(HttpWebResponse resp)
        {
            if ((int)resp.StatusCode >= 299 || (int)resp.StatusCode < 200)
            {
                return string.Empty;
            }

            using (var stream = new StreamReader(resp.GetResponseStream()))
            {
                var result = new char[120];
                stream.Read(result, 0, result.Length);

                return new string(result);
            }
        }
    }
}
