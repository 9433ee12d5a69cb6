using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using DS3Explore.Extensions;
using DS3Explore.Models;

namespace DS3Explore.Converters
{
	/// <summary>
	/// Expects the file name, its data type and the selected flag, in that order. Any malformed
	/// input gives white.
	/// </summary>
	internal class FilenameToForegroundColorConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Default out
			SolidColorBrush resBrush = Brushes.White;

			// Exit the function if invalid values have been passed in.
			if (values.Length != 3) return resBrush;

			string fileName = values[0] as string;
			if (string.IsNullOrEmpty(fileName)) return resBrush;

			if (!(values[1] is VMDataType)) return resBrush;
			VMDataType dataType = (VMDataType)values[1];

			if (!(values[2] is bool)) return resBrush;
			// A selected row uses the system highlight text colour, which takes precedence over
			// the colour for the file kind.
			if ((bool)values[2]) return SystemColors.HighlightTextBrush;

			// If we reached here, we have been passed valid informatiom. Determine our selection, and we can continue.
			if (Path.GetExtension(fileName).NullToEmpty().ToLower() == ".dcx" || fileName == "/param/regulation/regulation.regbnd.dcx.enc") return Brushes.Blue;
			else
			{
				int decimalValue;
				// Names that parse fully as hexadecimal are red only inside a BND4 key; otherwise
				// they fall through to black.
				if (int.TryParse(fileName, System.Globalization.NumberStyles.HexNumber, null, out decimalValue))
				{
					if (dataType == VMDataType.Key_BND4)
					{
						return Brushes.Red;
					}
				}

				return Brushes.Black;
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
