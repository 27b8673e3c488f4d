using System.Net;

namespace GARRALIA.SharedClasses.Helpers
{
    /// <summary>
    /// Helpers shared by the programs (partial: each group of helpers in its own file).
    /// </summary>
    public static partial class SharedMethods
    {
        /// <summary>
        /// True when the server at url answers at all (an HTTP error status counts as an answer).
        /// </summary>
        public static bool CheckInternetConnection(string url)
        {
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.Timeout = 5000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException e)
            {
                using (e.Response)
                {
                    return e.Response != null;
                }
            }
        }
    }
}
