/*
 * Builds a bug report form and posts it to the fixed bug report endpoint. SubmitBugReport first
 * packs the listed attachment files into a temporary zip and cleans the three text fields. It then
 * starts a request on a fresh BugReportConnection. When that request finishes, its callback
 * deletes the zip and passes the success flag on to the caller's handler.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using CyroRix.Net;

namespace Project.Client.Connection
{
    public class BugReportConnection : Connection_PHP
    {
        private const string _connectionUrl = "https://service.example/projects/bugreport.php";
        private const int MaxLength_Attempting = 1000;
        private const int MaxLength_Expecting = 1000;
        private const int MaxLength_Actually = 1000;

        /// <summary>
        /// CleanInputString strips these from every text field.
        /// </summary>
        private readonly string[] _reservedCharacters = new string[]{ "|", "`" };

        public delegate void BugReportResponseHandler(bool success);

        protected override string ConnectionUrl
        {
            get
            {
                return _connectionUrl;
            }
        }

        protected void SubmitBugReport(string projectName, string versionName, bool isManual, string attempting, string expecting, string actually, string[] attachFilePaths, BugReportResponseHandler responseCallback, WWWOutputHandler outputCallback)
        {
            // The zip path has to outlive this method because the form sends the file after it
            // returns. The file is removed only in the completion callback below.
            string zipFilePath = CompressFiles(attachFilePaths);
            var request = new BugReportConnection();
            if (outputCallback != null) request.OutputHandler += outputCallback;
            // The zip is deleted before the caller's handler runs. HandleSubmitBugReportResponse
            // expects its arg to be the responseCallback passed here.
            request.GenerateWWWRequest((s, r, a) => { File.Delete(zipFilePath); request.HandleSubmitBugReportResponse(s, r, a); }, responseCallback, null, WWWForm.ProgressKind.None,
                new FormData("pn", projectName),
                new FormData("vn", versionName),
                new FormData("at", CleanInputString(attempting, MaxLength_Attempting)),
                new FormData("ex", CleanInputString(expecting, MaxLength_Expecting)),
                new FormData("ac", CleanInputString(actually, MaxLength_Actually)),
                new FormData(zipFilePath));
        }

        private static string CompressFiles(string[] attachFilePaths)
        {
            byte[] buffer = new byte[4096];
            string zipPath = Path.GetTempFileName();
            using (FileStream filePipe = File.OpenWrite(zipPath))
            {
                using (ZipOutputStream zipStream = new ZipOutputStream(filePipe))
                {
                    // SharpZipLib levels run from 0 (store only) to 9 (smallest output).
                    zipStream.SetLevel(3);
                    foreach (var filePath in attachFilePaths)
                    {
                        // Paths that do not exist are skipped without notice. If none remain, the
                        // zip holds no entries.
                        if (File.Exists(filePath))
                        {
                            using (FileStream reader = File.OpenRead(filePath))
                            {
                                // Only the file name is kept, so folder structure is dropped from
                                // the archive.
                                ZipEntry entry = new ZipEntry(ZipEntry.CleanName(Path.GetFileName(filePath)));
                                entry.Size = reader.Length;
                                zipStream.PutNextEntry(entry);
                                // Copies the file in 4096-byte chunks until Read returns 0.
                                int sourceBytes = reader.Read(buffer, 0, buffer.Length);
                                while (sourceBytes > 0)
                                {
                                    zipStream.Write(buffer, 0, sourceBytes);
                                    sourceBytes = reader.Read(buffer, 0, buffer.Length);
                                }
                            }
                        }
                    }
                }
            }
            return zipPath;
        }

        private string CleanInputString(string str, int maxLength)
        {
            foreach (var reservedCharacter in _reservedCharacters)
                str = str.Replace(reservedCharacter, String.Empty);
            // Removal runs before truncation, so the limit applies to the cleaned text. With a
            // limit of 3, "a|b`cd" first becomes "abcd" and then "abc".
            str = str.Substring(0, Math.Min(str.Length, maxLength));
            return str;
        }

        private void HandleSubmitBugReportResponse(bool success, string response, object arg)
        {
            // Any other arg, including null, means no one is notified.
            if (arg is BugReportResponseHandler)
                (arg as BugReportResponseHandler)(success);
        }
    }
}
