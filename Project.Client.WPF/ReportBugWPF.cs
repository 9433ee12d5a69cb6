/*
 * Shows the bug report window modally and reports "Bug Report Sent" only when it closes with
 * DialogResult true.
 */
using System.Windows;
using static CyroRix.Net.Connection_PHP;
using CyroRix.WPF.CustomControls;

namespace Project.Client.WPF {
	public static class ReportBugWPF {
		public static void ShowDialog(WWWOutputHandler outputCallback) {
			var reportBug = new ReportBug();
			bool? result = reportBug.ShowDialog();
			if (result != null && result.Value)
				outputCallback("Bug Report Sent");
		}
	}
}
