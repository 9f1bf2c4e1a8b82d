using System.Net.Http;
using System.Threading.Tasks;

namespace obvorio
{
    public class CustomTools
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Sends a GET request and returns the response body as text.
        /// </summary>
        public async Task<string> Get(string url)
        {
            return await client.GetStringAsync(url);
        }
    }
}
