using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CyroRix.IPC;
using CyroRix.Logging;
using DarkSouls3.FileTypes;
using DS3Explore.Config;
using DS3Explore.Controls;
using DS3Explore.DS3Helpers;
using DS3Explore.Models;
using Project.Client;
using Project.Client.WPF;
using UnityInterop;

namespace DS3Explore
{
    /// <summary>
    /// The program's window: the archive tree, the renderer's panel with its options, the output
    /// box and the warning line, and the handlers of every command.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// What the warning line shows (Message) and what the Warning Details popup adds (Details).
        /// </summary>
        public class WarningInfo
        {
            public WarningInfo(string message, string details)
            {
                Message = message;
                Details = details;
            }

            public string Message { get; private set; }
            public string Details { get; private set; }
        }

        /// <summary>
        /// The renderer, a Unity player, relative to the program's folder.
        /// </summary>
        private const string RendererPath = @"Renderer\DS3ExploreRenderer.exe";

        /// <summary>
        /// The channel name that the program and the renderer share.
        /// </summary>
        private const string InteropProjectName = "DS3Explore";

        /// <summary>
        /// The file given to the renderer with -logFile; the bug report attaches it.
        /// </summary>
        internal static readonly string RendererLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Renderer.log");

        /// <summary>
        /// The renderer's process, ended on close and before a crash report.
        /// </summary>
        public static Process UnityProcess;

        private readonly DarkSoulsConfigFormat _config = DarkSoulsConfigFormat.Load();
        private readonly DispatcherTimer _interopTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(15) };
        private ArchiveBase[] _rootArchives;
        private IntPtr _unityHWND = IntPtr.Zero;
        private WarningInfo _warning;

        public MainWindow()
        {
            InitializeComponent();
            OptionsPanel.DataContext = _config;
        }

        #region - Renderer -

        /// <summary>
        /// Opens the channel, starts the renderer inside the panel and pumps the channel on a timer.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Interop.Init(InteropSide.WPF, InteropProjectName,
                ok => Output(ok ? "Renderer connected" : "Renderer connection failed"),
                error => Output("Renderer: " + error),
                msg => Interop_MessageReceived(this, new ReceivedMessageEventArgs(msg)));

            string rendererPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RendererPath);
            if (File.Exists(rendererPath))
            {
                UnityProcess = Process.Start(new ProcessStartInfo(rendererPath,
                    $"-parentHWND {RendererPanel.Handle.ToInt64()} -logFile \"{RendererLogPath}\"") { UseShellExecute = false });
            }
            else
            {
                Output("Renderer not found: " + rendererPath);
            }

            RendererPanel.Resize += (s, args) => FitRendererWindow();
            _interopTimer.Tick += InteropTimer_Tick;
            _interopTimer.Start();
        }

        /// <summary>
        /// Pumps the channel; once the renderer's window shows up in the panel it is told its handle.
        /// </summary>
        private void InteropTimer_Tick(object sender, EventArgs e)
        {
            Interop.Update();
            if (_unityHWND == IntPtr.Zero)
            {
                _unityHWND = GetWindow(RendererPanel.Handle, GW_CHILD);
                if (_unityHWND != IntPtr.Zero)
                {
                    FitRendererWindow();
                    WPF2Unity.SendInitData(_unityHWND);
                }
            }
        }

        private void Interop_MessageReceived(object sender, ReceivedMessageEventArgs e)
        {
            switch ((IPCMessageType)e.Data.DataType)
            {
                case IPCMessageType.UnityInit:
                    WPF2Unity.SendOptionsData(_config);
                    break;
                case IPCMessageType.IPCActionFailed:
                    SetWarning(new WarningInfo("The renderer failed to show the entry", Encoding.UTF8.GetString(e.Data.Data)));
                    break;
            }
        }

        private void FitRendererWindow()
        {
            if (_unityHWND != IntPtr.Zero)
            {
                MoveWindow(_unityHWND, 0, 0, RendererPanel.Width, RendererPanel.Height, true);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _interopTimer.Stop();
            Interop.Deinit();
            if (UnityProcess != null)
            {
                if (!UnityProcess.HasExited)
                {
                    UnityProcess.Kill();
                }
                UnityProcess = null;
            }
        }

        /// <summary>
        /// The option check boxes write to the settings through their bindings; the settings are
        /// saved and sent to the renderer.
        /// </summary>
        private void Option_Click(object sender, RoutedEventArgs e)
        {
            _config.Save();
            WPF2Unity.SendOptionsData(_config);
        }

        private const uint GW_CHILD = 5;

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        #endregion

        #region - Archive tree and preview -

        private void ScanArchives_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string folder = PickFolder("Select the game's folder (the one holding Data0.bdt)", _config.GameFolder);
            if (folder == null) return;

            _config.GameFolder = folder;
            _config.Save();
            _rootArchives = ArchiveScanner.ScanRootArchives(folder, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ArchiveNames.txt"));
            ArchiveTree.Model = ArchiveTreeModel.CreateTreeNodes(_rootArchives);
            Output($"Scanned {folder}: {Array.FindAll(_rootArchives, a => a != null).Length} root archives");
        }

        private void SelectOutputDir_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string folder = PickFolder("Select the output folder", _config.OutputFolder);
            if (folder == null) return;

            _config.OutputFolder = folder;
            _config.Save();
            Output("Output folder: " + folder);
        }

        /// <summary>
        /// The selected row's model when it is an entry (not a root archive or a placeholder).
        /// </summary>
        private ArchiveModel SelectedEntry
        {
            get
            {
                ArchiveModel model = (ArchiveTree.SelectedItem as TreeNode)?.Tag as ArchiveModel;
                return model != null && !model.IsPlaceholderEntry && model.DataAccessPath.Depth > 0 ? model : null;
            }
        }

        private void Entry_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedEntry != null && !string.IsNullOrEmpty(_config.OutputFolder);
        }

        /// <summary>
        /// Writes the entry's bytes, decompressed, to its file-system path under the output folder.
        /// </summary>
        private void Extract_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ArchiveModel model = SelectedEntry;
            if (!model.DataAccessPath.GetEntry(out ArchiveEntryBase entry))
            {
                Output("Cannot read " + model.DataAccessPath);
                return;
            }

            string path = model.DataAccessPath.GetFileSystemFriendlyPath(_config.OutputFolder);
            using (FileStream file = File.Create(path))
            {
                entry.WriteBytesToStream(file, true);
            }
            Output("Extracted " + path);
        }

        /// <summary>
        /// Removes the extracted copy of the entry; the game's archives stay as they are.
        /// </summary>
        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string path = SelectedEntry.DataAccessPath.GetFileSystemFriendlyPath(_config.OutputFolder);
            if (File.Exists(path))
            {
                File.Delete(path);
                Output("Deleted " + path);
            }
            else
            {
                Output("Not extracted: " + path);
            }
        }

        /// <summary>
        /// Sends a selected texture, or a selected model with the textures its materials name, to
        /// the renderer.
        /// </summary>
        private void ArchiveTree_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The entries of a TPF are its textures, named without an extension.
            ArchiveModel model = SelectedEntry;
            bool isTexture = model != null && (model.DataType == VMDataType.DDS
                || ((ArchiveTree.SelectedItem as TreeNode).Parent.Tag as ArchiveModel)?.DataType == VMDataType.TPF);
            if (model == null || (!isTexture && model.DataType != VMDataType.FLVER)) return;
            if (!model.DataAccessPath.GetEntry(out ArchiveEntryBase entry)) return;

            SetWarning(null);
            byte[] bytes = entry.GetSerializedBytes();
            if (isTexture)
            {
                WPF2Unity.SendStart(1);
                WPF2Unity.SendDdsBytes(IPCMessageType.Bytes_DDS, bytes, model.Name);
                WPF2Unity.SendDone();
                return;
            }

            var textures = new List<Tuple<IPCMessageType, byte[], string>>();
            var missing = new List<string>();
            var locator = new MeshTextureLocator(model.DataAccessPath, _rootArchives);
            var kinds = new[]
            {
                Tuple.Create(MaterialParameterScanner.TextureParamType.Diffuse, IPCMessageType.Bytes_DDS),
                Tuple.Create(MaterialParameterScanner.TextureParamType.Bump, IPCMessageType.Bytes_DDS_NRM),
                Tuple.Create(MaterialParameterScanner.TextureParamType.Specular, IPCMessageType.Bytes_DDS_SPEC),
            };
            foreach (FLVER_MaterialParameter parameter in FLVER.FromBuffer(bytes).Materials.SelectMany(m => m.Parameters))
            {
                var scanner = new MaterialParameterScanner(parameter);
                foreach (var kind in kinds)
                {
                    string textureName = scanner.FindParameterOfType(kind.Item1);
                    if (textureName.Length == 0 || textures.Exists(t => t.Item3 == textureName) || missing.Contains(textureName)) continue;

                    byte[] dds = locator.Find(textureName);
                    if (dds == null) missing.Add(textureName);
                    else textures.Add(Tuple.Create(kind.Item2, dds, textureName));
                }
            }

            WPF2Unity.SendStart(textures.Count + 1);
            foreach (var texture in textures)
            {
                WPF2Unity.SendDdsBytes(texture.Item1, texture.Item2, texture.Item3);
            }
            WPF2Unity.SendFlverBytes(bytes);
            WPF2Unity.SendDone();

            if (missing.Count > 0)
            {
                SetWarning(new WarningInfo($"{missing.Count} texture(s) of {model.Name} not found", string.Join(Environment.NewLine, missing)));
            }
        }

        #endregion

        #region - Service, logs, renderer commands and warnings -

        private void UpdateCheck_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            VersionCheckWPF.CheckForUpdates(Output, this);
        }

        private void ReportBug_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ReportBugWPF.ShowDialog(Output);
        }

        private void Donate_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DonateLink.LaunchDefaultBrowserAtLink(Output);
        }

        private void OpenLog_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = File.Exists(Log.LogPath);
        }

        private void OpenLog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Process.Start(Log.LogPath);
        }

        private void OpenRendererLog_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = File.Exists(RendererLogPath);
        }

        private void OpenRendererLog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Process.Start(RendererLogPath);
        }

        private void ResetCamera_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            WPF2Unity.SendCommand(IPCCommandType.ResetCamera);
        }

        private void WarningDetails_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _warning != null;
        }

        private void WarningDetails_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            new WarningDetailsPopup { Owner = this, Details = _warning }.ShowDialog();
        }

        /// <summary>
        /// Shows the warning on the warning line; null clears it.
        /// </summary>
        private void SetWarning(WarningInfo warning)
        {
            _warning = warning;
            WarningText.Text = warning?.Message ?? string.Empty;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Appends a line to the output box and the log; callable from any thread.
        /// </summary>
        internal void Output(string message)
        {
            Log.LogMessage(message);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                OutputBox.AppendText(message + Environment.NewLine);
                OutputBox.ScrollToEnd();
            }));
        }

        /// <summary>
        /// Returns the chosen folder, or null when the dialog is cancelled.
        /// </summary>
        private static string PickFolder(string description, string startFolder)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = description, SelectedPath = startFolder ?? string.Empty })
            {
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        #endregion
    }
}
