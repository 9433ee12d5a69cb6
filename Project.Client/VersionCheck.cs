/*
 * Public update check. After confirming that ProjectClient.Init ran, it runs UpdateConnection's
 * request with the stored project and version and reports through the caller's handlers.
 */
using Project.Client.Connection;
using Project.Client.Exceptions;
using ICSharpCode.SharpZipLib.Zip;
using CyroRix.Net;

namespace Project.Client
{
    public class VersionCheck : UpdateConnection
    {
        public static void CheckForUpdates (VersionResponseHandler responseCallback, WWWOutputHandler outputCallback)
        {
            if (!ProjectClient.InitDone) throw new ProjectUnitializedException();
            new VersionCheck().UpdateCheck(ProjectClient.ProjectConst, ProjectClient.VersionConst, responseCallback, outputCallback);
        }
    }
}
