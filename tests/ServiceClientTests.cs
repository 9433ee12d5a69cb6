/*
 * Runs the static ProjectClient calls against a local Kestrel host that is reached through a
 * ServiceProxy installed as the process-wide default web proxy, so requests to the service's URLs
 * land there. One ServicePeer is shared by every test in the collection. Each test sets Reply or
 * FileReply, starts a client call through Call, which waits for its callback, and then checks the
 * URL, form fields and upload that the peer recorded. A Lazy guard checks that the calls throw
 * before Init and then initialises ProjectClient once.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using CyroRix.Net;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Logging;
using Project.Client;
using Project.Client.Connection;
using Project.Client.Exceptions;
using ProjectService;
using Xunit;

namespace DS3Explore.Tests
{
    /// <summary>
    /// Loopback peer for the service's URLs, reached through WebRequest.DefaultWebProxy (the stand-in's
    /// ServiceProxy, trusting only the peer's certificate): keeps the last request's URL, posted form and
    /// its first file, and answers Reply as text or FileReply as a download (named FileName, if set).
    /// </summary>
    public sealed class ServicePeer : IDisposable
    {
        private readonly WebApplication _app;
        private readonly ServiceProxy _proxy;
        /// <summary>
        /// Written by the request handler on a server thread and read by the test after the client
        /// callback or Received fires; each request overwrites the previous values.
        /// </summary>
        public string Reply, FileName, Url;
        public byte[] FileReply, Upload;
        public IFormCollection Form;
        /// <summary>
        /// Auto-reset: one Set releases a single WaitOne, and a Set with no waiter stays pending
        /// until the next wait.
        /// </summary>
        public readonly AutoResetEvent Received = new AutoResetEvent(false);

        public ServicePeer()
        {
            // The same certificate serves Kestrel's HTTPS and is the only one the validation
            // callback below accepts.
            X509Certificate2 certificate = ServiceProxy.CreateCertificate();
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = certificate));
            _app = builder.Build();
            // Port 0 lets the OS pick free ports; once StartAsync finishes, Urls holds the ports
            // actually bound.
            _app.Urls.Add("http://127.0.0.1:0");
            _app.Urls.Add("https://127.0.0.1:0");
            // Every request, on any path, is handled the same way; Received is set before the
            // reply is written, so a waiting test can run before the response is finished.
            _app.Run(async c =>
            {
                Url = c.Request.GetEncodedUrl();
                Form = await c.Request.ReadFormAsync();
                var upload = new MemoryStream();
                // Only the first uploaded file is kept.
                if (Form.Files.Count > 0) await Form.Files[0].CopyToAsync(upload);
                Upload = upload.ToArray();
                Received.Set();
                if (FileReply == null) { await c.Response.WriteAsync(Reply); return; }
                c.Response.ContentType = "application/octet-stream";
                // Without FileName the header carries only the disposition type, and the client
                // then names the saved file after the URL's last segment.
                c.Response.Headers.ContentDisposition = FileName == null ? "attachment" : "attachment; filename=\"" + FileName + "\"";
                await c.Response.Body.WriteAsync(FileReply);
            });
            _app.StartAsync().Wait();
            // ports[0] and ports[1] are read as the HTTP and HTTPS ports, following the order of
            // the Urls.Add calls.
            int[] ports = _app.Urls.Select(u => new Uri(u).Port).ToArray();
            _proxy = new ServiceProxy(0, ports[0], ports[1]);
            // Process-wide, so it affects every WebRequest that uses the default proxy; the
            // unreachable-service test swaps it and restores it afterwards.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + _proxy.Port);
            // Also process-wide: a server certificate passes only when its hash equals the peer's.
            ServicePointManager.ServerCertificateValidationCallback = (s, c, chain, errors) => c.GetCertHashString() == certificate.GetCertHashString();
        }

        public void Dispose()
        {
            _proxy.Dispose();
            _app.StopAsync().Wait();
        }
    }

    /// <summary>
    /// xUnit creates one ServicePeer for all tests in this collection and disposes it after the
    /// last one.
    /// </summary>
    [CollectionDefinition("ProjectClient")]
    public class ProjectClientCollection : ICollectionFixture<ServicePeer> { }

    /// <summary>
    /// ProjectClient is static and initialised once: every test that uses it sits in this collection.
    /// </summary>
    [Collection("ProjectClient")]
    public class ServiceClientTests
    {
        /// <summary>
        /// Static and read by the lambda given to Init, so a test sets it before sending a report
        /// and later tests see the last value.
        /// </summary>
        private static string[] _files = new string[0];
        private readonly ServicePeer _peer;

        /// <summary>
        /// Runs once across all test instances; if any assertion inside it fails, Lazy caches that
        /// exception and every later test rethrows it.
        /// </summary>
        private static readonly Lazy<bool> Started = new Lazy<bool>(() =>
        {
            Assert.Throws<ProjectUnitializedException>(() => VersionCheck.CheckForUpdates(a => { }, null));
            Assert.Throws<ProjectUnitializedException>(() => BugReport.SendManualBugReport("", "", "", s => { }, null));
            Assert.Throws<ProjectUnitializedException>(BugReport.SendAutoBugReport);
            ProjectClient.Init("DS3Explore", "1.0", null, () => _files);
            // A second Init must throw; the constants test then confirms the first values were
            // kept.
            Assert.ThrowsAny<Exception>(() => ProjectClient.Init("Other", "2.0"));
            return ProjectClient.InitDone;
        });

        public ServiceClientTests(ServicePeer peer)
        {
            _peer = peer;
            // The fixture is shared, so each test starts from a plain text reply of "1"; FileName
            // is left alone and set by the tests that need it.
            _peer.Reply = "1";
            _peer.FileReply = null;
            Assert.True(Started.Value);
        }

        /// <summary>
        /// The client's callback becomes SetResult, so a second report of the same call throws
        /// there; an Assert fails if no report arrives within 30 s.
        /// </summary>
        private static T Call<T>(Action<Action<T>> start)
        {
            var done = new TaskCompletionSource<T>();
            start(done.SetResult);
            Assert.True(done.Task.Wait(30000));
            return done.Task.Result;
        }

        private static string TempFile(string name, string text)
        {
            // The Guid prefix keeps names unique, and the zip entry is expected to carry this file
            // name.
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void InitOnceOnly_CallsBeforeInitThrow()
        {
            Assert.Equal("DS3Explore 1.0", ProjectClient.ProjectConst + " " + ProjectClient.VersionConst);
        }

        [Theory]
        [InlineData("10", true, false, null)]
        [InlineData("111.1|-|http://service.example/f.zip|-|Fixes", true, true, null)]
        [InlineData("111.1|-|http://service.example/f.zip", false, true, "Invalid Content Data")]
        [InlineData("0Unknown project", false, false, "Unknown project")]
        public void CheckForUpdates_ReadsTheReply(string reply, bool success, bool outdated, string error)
        {
            _peer.Reply = reply;
            UpdateResponseArgs a = Call<UpdateResponseArgs>(d => VersionCheck.CheckForUpdates(r => d(r), null));

            // Although the project URL uses HTTPS, the peer records it because the proxy forwards
            // it, along with the pn and vn values from Init.
            Assert.Equal("https://service.example/projects/update.php pn=DS3Explore vn=1.0", $"{_peer.Url} pn={_peer.Form["pn"]} vn={_peer.Form["vn"]}");
            Assert.Equal((success, outdated, error), (a.Success, a.Outdated, a.Error));
            if (success && outdated)
                Assert.Equal(("1.1", "http://service.example/f.zip", "Fixes"), (a.ServerVersion, a.UpdateUrl, a.Changelog));
        }

        [Fact]
        public void ManualBugReport_CleansAndCutsTextsAndUploadsTheFilesZipped()
        {
            _files = new[] { TempFile("log.txt", "log lines") };
            string longText = "a|b`c" + new string('x', 1200);
            bool sent = Call<bool>(d => BugReport.SendManualBugReport("open|ing", "a `tree`", longText, s => d(s), null));

            Assert.True(sent);
            Assert.Equal("https://service.example/projects/bugreport.php", _peer.Url);
            // Traced: '|' and '`' are removed and the result is then cut to 1000 characters;
            // "a|b`c" plus 1200 x becomes "abc" plus 997 x, so the cut comes after cleaning.
            Assert.Equal("opening|a tree|abc" + new string('x', 997),
                string.Join("|", _peer.Form["at"], _peer.Form["ex"], _peer.Form["ac"]));
            AssertZipHolds(_files[0], "log lines");
        }

        [Fact]
        public void AutoBugReport_UploadsTheFilesZipped()
        {
            _files = new[] { TempFile("crash.txt", "crash") };
            // Every earlier request left a Set that may still be pending, so the event is cleared
            // before the send.
            _peer.Received.Reset();
            // There is no callback, so completion is seen only through the peer's event.
            BugReport.SendAutoBugReport();

            Assert.True(_peer.Received.WaitOne(30000));
            // pn and vn are filled, and at is empty, which leaves the trailing space.
            Assert.Equal("DS3Explore 1.0 ", $"{_peer.Form["pn"]} {_peer.Form["vn"]} {_peer.Form["at"]}");
            AssertZipHolds(_files[0], "crash");
        }

        private void AssertZipHolds(string file, string text)
        {
            using (var zip = new ZipFile(new MemoryStream(_peer.Upload)))
            {
                // Single throws unless the upload holds exactly one entry.
                ZipEntry entry = zip.Cast<ZipEntry>().Single();
                Assert.Equal(System.IO.Path.GetFileName(file), entry.Name);
                Assert.Equal(text, new StreamReader(zip.GetInputStream(entry)).ReadToEnd());
            }
        }

        [Theory]
        [InlineData("1http://service.example/give", "http://service.example/give")]
        [InlineData("0Unknown project", "")]
        public void GetDonateUrl_GivesTheUrlOrEmpty(string reply, string url)
        {
            _peer.Reply = reply;
            Assert.Equal(url, Call<string>(d => DonateLink.GetDonateUrl(u => d(u), null)));
            Assert.Equal("https://service.example/projects/donate.php", _peer.Url);
        }

        [Fact]
        public void UnreachableService_GivesTheFailureText()
        {
            // Port 0 claims a free port, and stopping the listener releases it, leaving the proxy
            // pointed at a port with no listener.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port);
            free.Stop();
            try
            {
                UpdateResponseArgs a = Call<UpdateResponseArgs>(d => VersionCheck.CheckForUpdates(r => d(r), null));
                Assert.False(a.Success);
                Assert.NotEmpty(a.Error);
                Assert.False(Call<bool>(d => BugReport.SendManualBugReport("", "", "", s => d(s), null)));
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        [Fact]
        public void FormPost_SendsFieldsAndFiles_SavesAFileReplyToTemp()
        {
            string name = Guid.NewGuid() + ".zip";
            // The folder part is dropped: the expected saved path is the temp directory plus the
            // bare name.
            _peer.FileName = "folder/" + name;
            _peer.FileReply = new byte[] { 80, 75, 5, 6, 0, 1 };
            var form = new WWWForm();
            form.AddField("pn", "DS3Explore");
            form.AddFile(TempFile("up.txt", "uploaded"));
            // A second AddField with an existing key is refused.
            Assert.Throws<InvalidOperationException>(() => form.AddField("pn", "again"));

            WWWFormPostResponse response = Call<WWWFormPostResponse>(d => form.SendPost("http://service.example/projects/files/x.zip", r => d(r)));

            Assert.Equal("DS3Explore uploaded", _peer.Form["pn"] + " " + System.Text.Encoding.UTF8.GetString(_peer.Upload));
            Assert.Equal(ResponseType.File, response.Result);
            Assert.Equal(System.IO.Path.Combine(System.IO.Path.GetTempPath(), name), response.Response);
            Assert.Equal(_peer.FileReply, File.ReadAllBytes(response.Response));
        }

        [Fact]
        public void FormPost_FileReplyWithADispositionTypeOnly_IsNamedAfterTheUrl()
        {
            string name = Guid.NewGuid() + ".zip";
            _peer.FileName = null;
            _peer.FileReply = new byte[] { 80, 75 };
            var form = new WWWForm();
            form.AddField("pn", "DS3Explore");
            // With no filename in the disposition, the saved file takes the URL's last segment.
            WWWFormPostResponse response = Call<WWWFormPostResponse>(d => form.SendPost("https://service.example/projects/files/" + name, r => d(r)));
            Assert.Equal(System.IO.Path.Combine(System.IO.Path.GetTempPath(), name), response.Response);
        }

        /// <summary>
        /// Subclass that gives access to the protected GenerateWWWRequest and formats its result as
        /// the flag and the response text joined by a space.
        /// </summary>
        private class FilePost : Connection_PHP
        {
            protected override string ConnectionUrl { get { return "http://service.example/projects/update.php"; } }

            public void Post(string file, Action<string> done)
            {
                GenerateWWWRequest((s, r, a) => done(s + " " + r), null, null, WWWForm.ProgressKind.None, new FormData(file));
            }
        }

        [Fact]
        public void ConnectionPost_OfAMissingFile_FailsAndTheNextPostIsSent()
        {
            var post = new FilePost();
            string missing = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".txt");
            // A file that cannot be opened is reported through the callback rather than thrown,
            // and the second post shows later requests still go out.
            Assert.StartsWith("False Could not find file", Call<string>(d => post.Post(missing, d)));
            Assert.Equal("True ", Call<string>(d => post.Post(TempFile("up.txt", "x"), d)));
        }
    }
}
