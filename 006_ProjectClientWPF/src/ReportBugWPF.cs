using System.Windows;
using static CyroRix.Net.Connection_PHP;
using CyroRix.WPF.CustomControls;

namespace Project.Client.WPF {
	public static class ReportBugWPF {
		public static void ShowDialog(WWWOutputHandler outputCallback) {
			var report_bug = new ReportBug();
			bool? result = report_bug.ShowDialog();
			if (result != null && result.Value)
				outputCallback("Bug Report Sent");
		}
	}
}
