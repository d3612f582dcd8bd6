using System.Net.Http;

namespace VOWHelper
{
    /// <summary>
    /// The HttpClient that the helper makes its VOW server calls with.
    /// </summary>
    public class VowHttpClient : HttpClient
    {
        public VowHttpClient(HttpMessageHandler handler) : base(handler)
        {
        }
    }
}
