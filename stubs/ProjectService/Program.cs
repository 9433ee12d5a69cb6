// Stand-in for the author's web service that Project.Client talks to
// (https://service.example/projects/update.php, bugreport.php, donate.php and the download files).
// It listens on 127.0.0.1 only; the client's URLs stay and reach it through the proxy setting
// (https_proxy=http://127.0.0.1:PORT, see ServiceProxy.cs), trusting the self-signed certificate
// that it writes to the temp folder (SSL_CERT_FILE). Its answers are computed from the request and
// from its settings file (projects.json), which is read anew for every request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ProjectService
{
    /// <summary>
    /// One project's entry in the settings file.
    /// </summary>
    public class ProjectSettings
    {
        public string LatestVersion { get; set; }
        public string DownloadUrl { get; set; }
        public string Changelog { get; set; }
        public string DonateUrl { get; set; }
    }

    /// <summary>
    /// The settings file: the port, the folders (relative to the file) and the projects by name.
    /// </summary>
    public class ServiceSettings
    {
        public int Port { get; set; }
        public string ReportFolder { get; set; }
        public string FileFolder { get; set; }
        public Dictionary<string, ProjectSettings> Projects { get; set; }
    }

    /// <summary>
    /// Answers update.php, donate.php and bugreport.php, and serves the projects' download files.
    /// </summary>
    public static class Program
    {
        private static string _settingsPath;

        /// <summary>
        /// Usage: ProjectService [settings file, default projects.json] [port, default the settings' Port].
        /// </summary>
        public static void Main(string[] args)
        {
            _settingsPath = Path.GetFullPath(args.Length > 0 ? args[0] : "projects.json");
            ServiceSettings settings = LoadSettings();
            int port = args.Length > 1 ? int.Parse(args[1]) : settings.Port;

            X509Certificate2 certificate = ServiceProxy.CreateCertificate();
            string certificatePath = Path.Combine(Path.GetTempPath(), "ProjectService.pem");
            File.WriteAllText(certificatePath, certificate.ExportCertificatePem());

            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = certificate));
            builder.WebHost.UseUrls("http://127.0.0.1:0", "https://127.0.0.1:0");
            WebApplication app = builder.Build();

            app.MapPost("/projects/update.php", context => Answer(context, "update.php", CheckUpdate));
            app.MapPost("/projects/donate.php", context => Answer(context, "donate.php", Donate));
            app.MapPost("/projects/bugreport.php", context => Answer(context, "bugreport.php", StoreBugReport));
            app.MapFallback("{*path}", ServeDownload);

            app.Start();
            int[] ports = app.Urls.Select(u => new Uri(u).Port).ToArray();
            using (new ServiceProxy(port, ports[0], ports[1]))
            {
                Console.WriteLine("Project service proxy on http://127.0.0.1:{0}, settings {1}", port, _settingsPath);
                Console.WriteLine("Its certificate for {0} is in {1}", ServiceProxy.Host, certificatePath);
                Console.WriteLine("Bug reports are stored in {0}", Folder(settings.ReportFolder));
                app.WaitForShutdown();
            }
        }

        private static ServiceSettings LoadSettings()
        {
            return JsonSerializer.Deserialize<ServiceSettings>(File.ReadAllText(_settingsPath));
        }

        private static string Folder(string name)
        {
            return Path.Combine(Path.GetDirectoryName(_settingsPath), name);
        }

        /// <summary>
        /// Reads the posted form, computes the reply ('1' or '0' first) and sends it as text.
        /// </summary>
        private static async Task Answer(HttpContext context, string script, Func<IFormCollection, ServiceSettings, string> reply)
        {
            IFormCollection form = await context.Request.ReadFormAsync();
            string text = reply(form, LoadSettings());
            Console.WriteLine("{0} {1} -> {2}", script, string.Join(" ", form.Select(f => f.Key + "=" + f.Value)), text);
            context.Response.ContentType = "text/plain; charset=utf-8";
            await context.Response.WriteAsync(text);
        }

        /// <summary>
        /// '10' when vn is the latest version, '11' + latest|-|download URL|-|changelog when it is older.
        /// </summary>
        private static string CheckUpdate(IFormCollection form, ServiceSettings settings)
        {
            ProjectSettings project;
            if (!settings.Projects.TryGetValue(form["pn"].ToString(), out project))
                return "0Unknown project: " + form["pn"];
            string vn = form["vn"];
            Version client, latest;
            bool older = Version.TryParse(vn, out client) && Version.TryParse(project.LatestVersion, out latest)
                ? client < latest
                : vn != project.LatestVersion;
            return older ? "11" + project.LatestVersion + "|-|" + project.DownloadUrl + "|-|" + project.Changelog : "10";
        }

        private static string Donate(IFormCollection form, ServiceSettings settings)
        {
            ProjectSettings project;
            if (!settings.Projects.TryGetValue(form["pn"].ToString(), out project))
                return "0Unknown project: " + form["pn"];
            return "1" + project.DonateUrl;
        }

        /// <summary>
        /// Stores the fields (fields.txt) and the uploaded files in a new folder under the report folder.
        /// </summary>
        private static string StoreBugReport(IFormCollection form, ServiceSettings settings)
        {
            if (string.IsNullOrEmpty(form["pn"]) || string.IsNullOrEmpty(form["vn"]))
                return "0Missing project name (pn) or version (vn)";
            string folder = Path.Combine(Folder(settings.ReportFolder), form["pn"] + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff"));
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "fields.txt"), form.Select(f => f.Key + "=" + f.Value));
            foreach (IFormFile file in form.Files)
            {
                using (FileStream stream = File.Create(Path.Combine(folder, Path.GetFileName(file.FileName))))
                    file.CopyTo(stream);
            }
            Console.WriteLine("Bug report stored in {0}", folder);
            return "1";
        }

        /// <summary>
        /// Serves the file of a project's download URL from the file folder as application/octet-stream.
        /// </summary>
        private static async Task ServeDownload(HttpContext context)
        {
            ServiceSettings settings = LoadSettings();
            string name = Path.GetFileName(context.Request.Path.Value);
            string file = Path.Combine(Folder(settings.FileFolder), name);
            bool listed = settings.Projects.Values.Any(p => new Uri(p.DownloadUrl).AbsolutePath == context.Request.Path.Value);
            Console.WriteLine("{0} {1} -> {2}", context.Request.Method, context.Request.Path, listed && File.Exists(file) ? file : "not found");
            if (!listed || !File.Exists(file))
            {
                context.Response.StatusCode = 404;
                await context.Response.WriteAsync("0No such file: " + context.Request.Path);
                return;
            }
            context.Response.ContentType = "application/octet-stream";
            context.Response.Headers.ContentDisposition = "attachment; filename=\"" + name + "\"";
            await context.Response.SendFileAsync(file);
        }
    }
}
