/*
 * Defines the routed Submit command bound by the bug report window.
 */
using System.Windows.Input;

namespace Project.Client.WPF.Commands {
    public static class ReportBug {
		public readonly static RoutedUICommand Submit = new RoutedUICommand("Submit", "Submit", typeof(ReportBug));
    }
}
