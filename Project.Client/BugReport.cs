/*
 * Sends bug reports for the initialised project through the inherited BugReportConnection,
 * covering both manual reports filled in by the user and automatic ones. Each send needs
 * ProjectClient.Init to have run first, because it reads the project and version values stored
 * there and the attachment provider that Init passes to BugReport.Init.
 */
using Project.Client.Connection;
using Project.Client.Exceptions;
using ICSharpCode.SharpZipLib.Zip;
using CyroRix.Net;

namespace Project.Client
{
    public class BugReport : BugReportConnection
    {
        /// <summary>
        /// Set only by Init. It stays null when no provider was given, and then reports carry no
        /// attachments.
        /// </summary>
        private static GetExtraBugReportFilesHandler GetExtraBugReportFiles;

        public static void SendManualBugReport(string attempting, string expecting, string actually, BugReportResponseHandler responseCallback, WWWOutputHandler outputCallback)
        {
            if (!ProjectClient.InitDone) throw new ProjectUnitializedException();
            new BugReport().SubmitBugReport(ProjectClient.ProjectConst, ProjectClient.VersionConst, true, attempting, expecting, actually, GetBugReportFiles(), responseCallback, outputCallback);
        }

        public static void SendAutoBugReport()
        {
            if (!ProjectClient.InitDone) throw new ProjectUnitializedException();
            // Auto reports go out with isManual false, empty text fields and do-nothing callbacks,
            // so the caller never learns the outcome.
            BugReportResponseHandler responseCallback = (s) => { };
            WWWOutputHandler outputCallback = (m) => { };
            new BugReport().SubmitBugReport(ProjectClient.ProjectConst, ProjectClient.VersionConst, false, "", "", "", GetBugReportFiles(), responseCallback, outputCallback);
        }

        internal static void Init(GetExtraBugReportFilesHandler handler)
        {
            GetExtraBugReportFiles = handler;
        }

        private static string[] GetBugReportFiles()
        {
            var files = new System.Collections.Generic.List<string>();
            if (GetExtraBugReportFiles != null) files.AddRange(GetExtraBugReportFiles());
            return files.ToArray();
        }
    }
}
