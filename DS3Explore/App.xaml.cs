/*
 * Handles crashes for a WPF window that runs a separate renderer process. The constructor sends
 * dispatcher, unobserved-task and Windows Forms thread exceptions to one handler, each with a
 * label naming its source. Startup then sets up the log and the project client, logs every
 * first-chance exception and adds the AppDomain handler. The handler stops the renderer process
 * held in MainWindow.UnityProcess, then sends an automatic bug report.
 */
using DarkSouls3;
using Project.Client;
using CyroRix.Logging;
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using UnityInterop;

namespace DS3Explore
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            Startup += App_Startup;


            // None of these handlers sets Handled or marks the task exception observed, so they
            // react to the exception without changing what happens to it afterwards.
            System.Windows.Application.Current.DispatcherUnhandledException += (s, e) =>
            {
                this.HandleUnhandledException(e.Exception, "Application.Current.DispaterUnhandledException");
                return;
            };

            TaskScheduler.UnobservedTaskException += (s, e) =>
            {
                this.HandleUnhandledException(e.Exception, "TaskScheduler.UnobservedTaskException");
                return;
            };

            System.Windows.Forms.Application.ThreadException += (s, e) =>
            {
                this.HandleUnhandledException(e.Exception, "System.Windows.Forms.Application.ThreadException");
                return;
            };
        }

        private void App_Startup(Object sender, StartupEventArgs args)
        {
            // The bug report (manual or after a crash) attaches the program's log and the renderer's.
            Log.Init("DS3Explore.log");
            // The output callback is queued onto the UI thread and does nothing if MainWindow is
            // not a DS3Explore.MainWindow. Attachment paths are checked with File.Exists, so a log
            // that was never written is left out rather than attached.
            ProjectClient.Init("DS3Explore", typeof(App).Assembly.GetName().Version.ToString(),
                m => Dispatcher.BeginInvoke(new Action(() => (MainWindow as DS3Explore.MainWindow)?.Output(m))),
                () => new[] { Log.LogPath, DS3Explore.MainWindow.RendererLogPath }.Where(System.IO.File.Exists).ToArray());

            // First-chance events fire for every thrown exception, including ones caught later, so
            // this logs handled exceptions too.
            AppDomain.CurrentDomain.FirstChanceException += (s, e) =>
            {
                Log.LogMessage($"Unhandled Exception in {s}:\r\n{e.Exception}");
            };

            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                // 'as' gives null when the thrown object is not an Exception.
                this.HandleUnhandledException(e.ExceptionObject as Exception, $@"AppDomain.CurrentDomain.UnhandledException");
                return;
            };
        }

        /// <summary>
        /// A failure while stopping the renderer is logged and swallowed, so the bug report below
        /// is still sent.
        /// </summary>
        private void HandleUnhandledException(Exception ex, String @event)
        {
            try
            {
                if (DS3Explore.MainWindow.UnityProcess != null)
                {
                    DS3Explore.MainWindow.UnityProcess.CloseMainWindow();
                    // CloseMainWindow only asks the process to close, so Kill is called until
                    // HasExited is true.
                    while (!DS3Explore.MainWindow.UnityProcess.HasExited)
                    {
                        DS3Explore.MainWindow.UnityProcess.Kill();
                    }

                    // Clearing the shared field stops a later handler from trying to shut down the
                    // same process again.
                    DS3Explore.MainWindow.UnityProcess = null;
                }
            }
            catch (Exception ex2)
            {
                Log.LogMessage(ex2.Message);
            }

            BugReport.SendAutoBugReport();
        }
    }
}
