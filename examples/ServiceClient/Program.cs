/*
 * Runs the client's service calls one after another and prints each outcome. Each call reports
 * through a callback, so it is handed a TaskCompletionSource's SetResult, and reading Task.Result
 * blocks until that callback has fired. The update check's result decides the last step: the form
 * is posted to its UpdateUrl only when Outdated is set.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CyroRix.Net;
using Project.Client;
using Project.Client.Connection;

namespace Examples.ServiceClient
{
    /// <summary>
    /// Talks to the project service (reached through https_proxy): Init, update check, manual bug
    /// report with the files given, donate URL (Project.Client), then posts a form to the update's
    /// download URL and prints where its file reply was saved (CyroRix.Net).
    /// Usage: ServiceClient VERSION [FILE...]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string version = args.Length > 0 ? args[0] : "1.0";
            // Every argument after the version; with only a version, or none, the array is empty,
            // e.g. "ServiceClient 2.0 a.txt b.txt" gives version 2.0 and files a.txt, b.txt.
            string[] files = args.Length > 1 ? args[1..] : new string[0];
            // Init gets a function returning that array rather than the array itself.
            ProjectClient.Init("DS3Explore", version, Console.WriteLine, () => files);
            Console.WriteLine("Init: project {0}, version {1}", ProjectClient.ProjectConst, ProjectClient.VersionConst);

            var update = new TaskCompletionSource<UpdateResponseArgs>();
            VersionCheck.CheckForUpdates(update.SetResult, Console.WriteLine);
            UpdateResponseArgs a = update.Task.Result;
            Console.WriteLine("Update check: success {0}, outdated {1}, server version {2}, URL {3}, changelog {4}, error {5}",
                a.Success, a.Outdated, a.ServerVersion, a.UpdateUrl, a.Changelog, a.Error);

            var report = new TaskCompletionSource<bool>();
            BugReport.SendManualBugReport("Opening Data1.bhd", "A tree of its files", "An empty tree", report.SetResult, null);
            // The count printed is the command-line file count, not one reported back by the call.
            Console.WriteLine("Bug report sent with {0} file(s): success {1}", files.Length, report.Task.Result);

            var donate = new TaskCompletionSource<string>();
            DonateLink.GetDonateUrl(donate.SetResult, null);
            Console.WriteLine("Donate URL: {0}", donate.Task.Result);

            // The post goes to a.UpdateUrl, so it is only tried when the check said the client is
            // outdated.
            if (!a.Outdated)
            {
                Console.WriteLine("Up to date: no download URL to post a form to");
                return;
            }
            var post = new TaskCompletionSource<WWWFormPostResponse>();
            var form = new WWWForm();
            form.AddField("pn", ProjectClient.ProjectConst);
            form.AddField("vn", ProjectClient.VersionConst);
            form.SendPost(a.UpdateUrl, post.SetResult);
            WWWFormPostResponse response = post.Task.Result;
            // On a File reply, Response is read as a saved file's path and its size is printed;
            // other replies get no suffix.
            Console.WriteLine("Form post to {0}: {1} {2}{3}", a.UpdateUrl, response.Result, response.Response,
                response.Result == ResponseType.File ? string.Format(" ({0} bytes)", new FileInfo(response.Response).Length) : "");
        }
    }
}
