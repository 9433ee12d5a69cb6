/*
 * Asks the donate endpoint for a donation URL for the given project and version, then hands that
 * URL to the caller's handler. An empty string stands for failure. Unlike the bug report path, the
 * request runs on this same instance, so the output handler is attached to it here.
 */
using System;
using CyroRix.Net;

namespace Project.Client.Connection
{
    public class DonateConnection : Connection_PHP
    {
        private const string _connectionUrl = "https://service.example/projects/donate.php";
        
        public delegate void DonateResponseHandler(string donationUrl);

        protected override string ConnectionUrl
        {
            get
            {
                return _connectionUrl;
            }
        }

        protected void Donate(string projectName, string versionName, DonateResponseHandler responseCallback, WWWOutputHandler outputCallback)
        {
            if (outputCallback != null) OutputHandler += outputCallback;
            GenerateWWWRequest(HandleDonateResponse, responseCallback, null, WWWForm.ProgressKind.None,
                new FormData("pn", projectName),
                new FormData("vn", versionName));
        }

        private void HandleDonateResponse(bool success, string response, object arg)
        {
            var handler = (arg as DonateResponseHandler);
            // The server's response body is taken as the URL only when the request succeeded.
            string url = success ? response : String.Empty;
            if (handler != null)
                handler(url);
        }
    }
}
