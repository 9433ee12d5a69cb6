/*
 * Holds the one-time client setup: the project and version strings sent with each request, an
 * optional message sink, and the bug report attachment provider, which Init forwards to BugReport.
 */
using System;
using Project.Client.Connection;
using Project.Client.Exceptions;
using ICSharpCode.SharpZipLib.Zip;
using CyroRix.Net;

namespace Project.Client
{
    public delegate string[] GetExtraBugReportFilesHandler();

    public static class ProjectClient
    {
        public delegate void OutputHandler (string message);

        private static OutputHandler _output;

        public static bool InitDone
        {
            get;
            private set;
        }

        public static string ProjectConst
        {
            get;
            private set;
        }

        public static string VersionConst
        {
            get;
            private set;
        }

        public static void Init(string projectConst, string versionConst, OutputHandler projectOutput = null, GetExtraBugReportFilesHandler getBugReportFiles = null)
        {
            // A second call throws, so these values cannot change once they are set.
            if (InitDone) throw new Exception("Project.Init must be called exactly once");
            ProjectConst = projectConst;
            VersionConst = versionConst;
            _output = projectOutput;
            BugReport.Init(getBugReportFiles);
            // Set last, so the checks elsewhere pass only after every value above is stored.
            InitDone = true;
        }

        public static void TryOutput(string message)
        {
            // Without a sink, messages are dropped.
            if (_output == null) return;
            _output(message);
        }
    }
}
