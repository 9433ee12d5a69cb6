/*
 * Public entry points for the donation link. One fetches the URL and passes it to a callback, and
 * the other fetches it and opens it in the system's default browser.
 */
using System;
using Project.Client.Connection;
using Project.Client.Exceptions;
using ICSharpCode.SharpZipLib.Zip;
using CyroRix.Net;

namespace Project.Client
{
    public class DonateLink : DonateConnection
    {
        public static void LaunchDefaultBrowserAtLink(WWWOutputHandler output)
        {
            DonateResponseHandler handler = (u) => { if (!String.IsNullOrEmpty(u)) OpenWebPage(u); };
            GetDonateUrl(handler, output);
        }

        private static void OpenWebPage(string url)
        {
            Uri uri;
            // Only absolute http or https URLs are launched. Anything else, such as a file path,
            // is ignored.
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                System.Diagnostics.Process.Start(uri.AbsoluteUri);
        }

        public static void GetDonateUrl(DonateResponseHandler responseCallback, WWWOutputHandler outputCallback)
        {
            new DonateLink().Donate(ProjectClient.ProjectConst, ProjectClient.VersionConst, responseCallback, outputCallback);
        }
    }
}
