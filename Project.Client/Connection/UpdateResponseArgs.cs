/*
 * Plain result object for update checks. Its fields are public so UpdateConnection can fill them
 * in after construction.
 */
namespace Project.Client.Connection
{
    public class UpdateResponseArgs
    {
        public bool Success;
        public string Error;

        public bool Outdated;
        public string ServerVersion;
        public string Changelog;
        public string UpdateUrl;

        internal UpdateResponseArgs(bool success, string output = "")
        {
            Success = success;
            // With the default output, a failed result starts with an empty Error.
            if (!Success) Error = output;
        }
    }
}
