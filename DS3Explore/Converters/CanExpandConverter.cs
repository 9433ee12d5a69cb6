/*
 * Maps a bool to visibility. True shows the element and false hides it, though it still takes up
 * layout space. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DS3Explore.Converters
{
	class CanExpandConverter : IValueConverter
	{
		public object Convert(object o, Type type, object parameter,
			CultureInfo culture)
		{
			return (bool)o ? Visibility.Visible : Visibility.Hidden;
		}

		public object ConvertBack(object o, Type type, object parameter,
			CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
