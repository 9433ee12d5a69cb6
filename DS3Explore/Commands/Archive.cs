/*
 * Declares the routed UI commands Extract and Delete, both owned by the Archive class.
 */
using System.Windows.Input;

namespace DS3Explore.Commands
{
    public static class Archive
    {
        public static readonly RoutedUICommand Extract = new RoutedUICommand("Extract", "Extract", typeof(Archive));
        public static readonly RoutedUICommand Delete = new RoutedUICommand("Delete", "Delete", typeof(Archive));
    }
}
