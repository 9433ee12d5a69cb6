using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Windows;

namespace CyroRix.WPF.CustomControls {
	/// <summary>
	/// Modal window over an owner that shows a text and a progress bar while a piece of work runs on a BackgroundWorker.
	/// </summary>
	public partial class ProgressDialog {
		private ProgressDialog() {
			InitializeComponent();
		}

		/// <summary>
		/// Runs work on a BackgroundWorker while a modal dialog over owner shows text and a progress bar, and
		/// returns when the work has ended. With reportsProgress the worker allows ReportProgress and the bar
		/// shows its percentage; else the bar runs without a value. An exception of the work is thrown again here.
		/// </summary>
		public static void Execute( Window owner, DoWorkEventHandler work, string title, string text, bool reportsProgress ) {
			var dialog = new ProgressDialog { Owner = owner, Title = title };
			dialog.TextBlock_Text.Text = text;
			dialog.ProgressBar_Progress.IsIndeterminate = !reportsProgress;
			var worker = new BackgroundWorker { WorkerReportsProgress = reportsProgress };
			Exception error = null;
			worker.DoWork += work;
			worker.ProgressChanged += ( s, e ) => dialog.ProgressBar_Progress.Value = e.ProgressPercentage;
			worker.RunWorkerCompleted += ( s, e ) => {
				error = e.Error;
				dialog.Close();
			};
			dialog.Closing += ( s, e ) => e.Cancel = worker.IsBusy;
			dialog.Loaded += ( s, e ) => worker.RunWorkerAsync();
			dialog.ShowDialog();
			if ( error != null )
				ExceptionDispatchInfo.Capture( error ).Throw();
		}
	}
}
