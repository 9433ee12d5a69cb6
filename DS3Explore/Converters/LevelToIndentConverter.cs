/*
 * Turns a tree depth into a left margin of 19 units per level, so level 2 gives a 38-unit indent.
 * Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DS3Explore.Converters
{
	class LevelToIndentConverter : IValueConverter
	{
		const double IndentSize = 19.0;

		public object Convert(object o, Type type, object parameter,
			CultureInfo culture)
		{
			return new Thickness((int)o * IndentSize, 0.0, 0.0, 0.0);
		}

		public object ConvertBack(object o, Type type, object parameter,
			CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
