/*
 * Update notification window that shows a changelog and, on Download, streams the file at
 * UpdateURL into the temp folder behind a progress dialog. It then selects the file in Explorer.
 * UpdateURL and UpdateVersion are plain fields that must be set before Download runs, as
 * VersionCheckWPF does when it creates the window.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using CyroRix.WPF.CustomControls;

namespace Project.Client.WPF {
	/// <summary>
	/// Interaction logic for UpdateDetected.xaml
	/// </summary>
	public partial class UpdateDetected {
		/// <summary>
		/// Dependency property so that XAML can bind the changelog text; it defaults to an empty
		/// string.
		/// </summary>
		public static readonly DependencyProperty ChangelogProperty = DependencyProperty.Register("Changelog",
																								  typeof (string),
																								  typeof (UpdateDetected),
																								  new UIPropertyMetadata(
																									  string.Empty));
		public string UpdateURL;
		public string UpdateVersion;

		public UpdateDetected() {
			InitializeComponent();
		}

		public string Changelog {
			get { return (string) GetValue(ChangelogProperty); }
			set { SetValue(ChangelogProperty, value); }
		}

		private void CommandBinding_Download_CanExecute( object sender, System.Windows.Input.CanExecuteRoutedEventArgs e ) {
			e.CanExecute = true;
		}

		private void CommandBinding_Download_Executed( object sender, System.Windows.Input.ExecutedRoutedEventArgs e ) {
			string text = string.Format("Downloading Update {0}...", UpdateVersion);
			ProgressDialog.Execute(this, DownloadUpdateFile, text, text, true);

			// Set after ProgressDialog.Execute returns, closing the window with a true result.
			DialogResult = true;
			e.Handled = true;
		}

		private void DownloadUpdateFile( object obj, DoWorkEventArgs e ) {
			var worker = obj as BackgroundWorker;
			string fileName = Path.GetFileName(UpdateURL);
			int queryLookup = fileName.IndexOf('?');
			if (queryLookup != -1) {
				fileName = fileName.Substring(0, queryLookup);
			}
			string updateFile = Path.Combine(Path.GetTempPath(), fileName);

			// Only the numbered candidates use this unescaped base name; the first candidate keeps
			// the name as it appears in the URL.
			string fileNameNoExt = Path.GetFileName(Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(fileName)));
			string fileExt = Path.GetExtension(fileName);
			int unique = 1;
			// A free name is needed because CreateNew below throws if the file exists; with
			// app.zip taken, the loop tries app(1).zip, then app(2).zip, and so on.
			while (File.Exists(updateFile)) {
				updateFile = Path.Combine(Path.GetTempPath(), fileNameNoExt + '(' + unique + ')' + fileExt);
				unique++;
			}


			worker.ReportProgress(0);
			var buffer = new byte[32768];
			using (WebResponse response = WebRequest.Create(UpdateURL).GetResponse()) {
				using (Stream responseStream = response.GetResponseStream()) {
					using (var file = new FileStream(updateFile, FileMode.CreateNew, FileAccess.Write)) {
						int result;
						while ((result = responseStream.Read(buffer, 0, buffer.Length)) > 0) {
							file.Write(buffer, 0, result);
							// Percentage of ContentLength written so far: after 16384 of 65536
							// bytes, Ceiling(0.25 * 100) gives 25.
							int progress = (int) Math.Ceiling((float) (file.Length)/response.ContentLength*
															  100.0f);
							worker.ReportProgress(progress);
						}
					}
				}
			}


			// Show the downloaded file in Explorer
			Process.Start("explorer.exe", "/select,\"" + updateFile + "\"");
		}
	}
}
