/*
 * Declares routed UI commands grouped as static fields under three owner classes. A
 * RoutedUICommand holds only display text, a name and its owner type and does nothing by itself.
 * Invoking one raises CanExecute and Executed events that route up the element tree until a
 * CommandBinding handles them.
 */
using System.Windows.Input;

namespace DS3Explore.Commands
{
    public static class ReportBug
    {
        public static readonly RoutedUICommand Submit = new RoutedUICommand("Submit", "Submit", typeof(ReportBug));
    }

    public static class UpdateDetected
    {
        public static readonly RoutedUICommand Download = new RoutedUICommand("Download", "Download", typeof(UpdateDetected));
    }

    public static class MainWindow
    {
        public static readonly RoutedUICommand ScanArchives = new RoutedUICommand("Scan Archives", "ScanArchives", typeof(MainWindow));
        public static readonly RoutedUICommand UpdateCheck = new RoutedUICommand("Update Check", "UpdateCheck", typeof(MainWindow));
        /// <summary>
        /// This command shares its name with the ReportBug class above, but it is a separate
        /// instance from ReportBug.Submit, so bindings for one never handle the other.
        /// </summary>
        public static readonly RoutedUICommand ReportBug = new RoutedUICommand("Report Bug", "ReportBug", typeof(MainWindow));
        public static readonly RoutedUICommand OpenLog = new RoutedUICommand("Open Log", "OpenLog", typeof(MainWindow));
        public static readonly RoutedUICommand OpenRendererLog = new RoutedUICommand("Open Renderer Log", "OpenRendererLog", typeof(MainWindow));
        public static readonly RoutedUICommand Donate = new RoutedUICommand("Donate", "Donate", typeof(MainWindow));
        public static readonly RoutedUICommand SelectOutputDir = new RoutedUICommand("Select Output Directory", "SelectOutputDir", typeof(MainWindow));
        public static readonly RoutedUICommand ResetCamera = new RoutedUICommand("Reset Camera", "ResetCamera", typeof(MainWindow));
        public static readonly RoutedUICommand WarningDetails = new RoutedUICommand("Warning Details", "WarningDetails", typeof(MainWindow));
    }
}
