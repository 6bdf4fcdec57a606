/*
 * Posts a fixed text string through a new WebClient and discards the returned response.
 */
namespace diagnostics
{
    using System.Net;


    public class TestUpdater
    {
        public void RetrieveNewTests()
        {
            var webClient = new WebClient();
            webClient.UploadString("url", "give updates pls");
        }
    }
}
