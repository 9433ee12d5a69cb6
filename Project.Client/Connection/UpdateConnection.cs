/*
 * Asks the update endpoint whether the given project version is outdated and turns the plain-text
 * reply into an UpdateResponseArgs for the caller. The first character of the reply flags the
 * result, and an outdated reply carries three fields after it.
 */
using System;
using CyroRix.Net;

namespace Project.Client.Connection
{
    public class UpdateConnection : Connection_PHP
    {
        private const string _connectionUrl = "https://service.example/projects/update.php";

        public delegate void VersionResponseHandler(UpdateResponseArgs args);

        protected override string ConnectionUrl
        {
            get
            {
                return _connectionUrl;
            }
        }

        protected void UpdateCheck(string projectName, string versionName, VersionResponseHandler responseCallback, WWWOutputHandler outputCallback)
        {
            if (outputCallback != null)
                OutputHandler += outputCallback;
            GenerateWWWRequest(HandleCheckVersionResponse, responseCallback, null, WWWForm.ProgressKind.None,
                new FormData("pn", projectName),
                new FormData("vn", versionName));
        }

        private void HandleCheckVersionResponse(bool success, string response, object arg)
        {
            var handler = (arg as VersionResponseHandler);
            UpdateResponseArgs handlerArgs = new UpdateResponseArgs(success);
            if (success)
            {
                // Any first character other than '1' counts as up to date, and the version, URL
                // and changelog fields stay null.
                handlerArgs.Outdated = response[0] == '1';
                if (handlerArgs.Outdated)
                {

                    // For example, "13.0|-|url|-|notes" after the flag yields version "13.0", URL
                    // "url" and changelog "notes". A separator inside the changelog produces four
                    // parts, and the reply is then treated as invalid.
                    string[] split = response.Substring(1).Split(new string[]{"|-|"}, StringSplitOptions.None);
                    if (split.Length != 3)
                    {
                        handlerArgs.Success = false;
                        handlerArgs.Error = "Invalid Content Data";
                    }
                    else
                    {
                        handlerArgs.ServerVersion = split[0];
                        handlerArgs.UpdateUrl = split[1];
                        handlerArgs.Changelog = split[2];
                    }
                }
            }
            else
            {
                // Replaces the empty Error the constructor set, so the caller sees the server's
                // reply text.
                handlerArgs.Error = response;
            }
            if (handler != null)
                handler(handlerArgs);
        }
    }
}
