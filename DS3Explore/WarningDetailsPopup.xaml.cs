/*
 * Popup window whose Details dependency property holds a MainWindow.WarningInfo, null by default,
 * so its XAML can bind to it and update when the property is set.
 */
using System.Windows;

namespace DS3Explore
{
    public partial class WarningDetailsPopup : Window
    {
        public static readonly DependencyProperty DetailsProperty = DependencyProperty.Register("Details", typeof(MainWindow.WarningInfo), typeof(WarningDetailsPopup), new UIPropertyMetadata(null));
        public MainWindow.WarningInfo Details
        {
            get { return (MainWindow.WarningInfo)GetValue(DetailsProperty); }
            set { SetValue(DetailsProperty, value); }
        }

        public WarningDetailsPopup()
        {
            this.InitializeComponent();
        }
    }
}
