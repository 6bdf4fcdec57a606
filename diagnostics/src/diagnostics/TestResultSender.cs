/*
 * Posts a report's JSON text to the diagTool SOAP service as testResult.json, with its length in
 * characters. The service's bool reply is logged and returned.
 */
using Corporate.Diagnostics;
using NLog;

namespace diagnostics
{
    public class TestResultSender
    {
        private readonly diagToolSoapClient _client;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public TestResultSender(diagToolSoapClient client)
        {
            _client = client;
        }

        public bool Send(string testResult)
        {
            var result = _client.SendDiagToolData(42, "testResult.json", testResult.Length, testResult);
            _logger.Info("Sent test results: " + result);
            return result;
        }
    }
}
