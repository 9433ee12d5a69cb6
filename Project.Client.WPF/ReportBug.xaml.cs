/*
 * Bug report window that, on Submit, sends the three text fields through a progress dialog and
 * then blocks until the send reports success or failure. HandleBugReport records the outcome and
 * signals _waitEvent, which releases the submit handler so it can write a result message and set
 * DialogResult. HandleMessage forwards intermediate messages to the client output.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using static Project.Client.Connection.BugReportConnection;
using Project.Client.WPF.Commands;
using static CyroRix.Net.Connection_PHP;
using CyroRix.WPF.CustomControls;

namespace Project.Client.WPF {
	/// <summary>
	/// Interaction logic for ReportBug.xaml
	/// </summary>
	public partial class ReportBug {
		/// <summary>
		/// Auto-reset, so each Set releases one WaitOne and the event drops back to unsignalled.
		/// </summary>
		private readonly AutoResetEvent _waitEvent = new AutoResetEvent( false );
		private bool _submitting = false;
		private bool _outputIsError = false;

		public ReportBug() {
			InitializeComponent();
		}

		private void CommandBinding_Submit_OnCanExecute( object sender, CanExecuteRoutedEventArgs e ) {
			e.CanExecute = !_submitting;
		}

		private void CommandBinding_Submit_OnExecuted( object sender, ExecutedRoutedEventArgs e ) {
			_submitting = true;
			// The texts are captured into locals so that the work delegate passes plain strings
			// rather than reading the controls.
			string attempting = TextBox_Attempting.Text;
			string expected = TextBox_Expected.Text;
			string actually = TextBox_Actually.Text;
			ProgressDialog.Execute(this,
								   delegate(object o, DoWorkEventArgs ea) {
									   BugReport.SendManualBugReport(attempting, expected, actually,
																	 HandleBugReport, HandleMessage);
								   }, "Sending Bug Report",
								   "Sending Bug Report", false);
			_waitEvent.WaitOne();
			string text;
			// On failure the three fields are echoed into the output text.
			if ( _outputIsError )
				text = string.Format( "Unable to send bug report\nAttempting: {0}\n\nExpected: {1}\n\nActually: {2}\n\n",
									 TextBox_Attempting.Text, TextBox_Expected.Text, TextBox_Actually.Text );
			else
				text = "Bug Report Success!";
			ProjectClient.TryOutput(text);
			e.Handled = true;
			// True only on success; ReportBugWPF reports "Bug Report Sent" only when this is true.
			DialogResult = !_outputIsError;
		}

		private void HandleBugReport( bool success ) {
			_outputIsError = !success;
			_waitEvent.Set();
		}

		private void HandleMessage( string message ) {
			ProjectClient.TryOutput(message);
		}
	}
}
