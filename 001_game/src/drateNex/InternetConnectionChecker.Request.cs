using System.Net;

namespace drateNex
{
    public static partial class InternetConnectionChecker
    {
        /// <summary>
        /// A plain GET of the address; the request goes through WebRequest.DefaultWebProxy (the
        /// system's HTTP proxy setting). Network failures and HTTP error statuses throw.
        /// </summary>
        private static string GetHtmlFromUri(string resource)
        {
            var request = (HttpWebRequest)WebRequest.Create(resource);
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                return ResponceToString(response);
            }
        }
    }
}
