/*
 * Builds a one-line detail label for an archive entry from its ID, offset and size, where -1 marks
 * a field as absent. Offset and size are printed in hex, and the ID, when present, in brackets.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DS3Explore.Models;

namespace DS3Explore.Converters
{
	internal class EntryToDetailsConverter : IValueConverter
	{
		#region - Private Internal Constants - 

		/// <summary>
		/// {0:X} prints uppercase hex with no padding, so 4096 becomes 0x1000.
		/// </summary>
		private const string OutFormat_Offset = "Offset 0x{0:X}";
		private const string OutFormat_Size = "(0x{0:X} bytes)";
		private const string OutFormat_OffsetSize = "Offset 0x{0:X}: (0x{1:X} bytes)";
		private const string OutFormat_IdOffset = "[{0}] Offset 0x{1:X}";
		private const string OutFormat_IdSize = "[{0}] (0x{1:X} bytes)";
		private const string OutFormat_IdOffsetSize = "[{0}] Offset 0x{1:X}: (0x{2:X} bytes)";

		#endregion

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
			if (value is ArchiveModel)
			{
				ArchiveModel model = value as ArchiveModel;
				// For example, ID 3 with offset 512 and size -1 gives "[3] Offset 0x200".
				if (model.ID != -1)
				{
					if (model.Offset != -1)
					{
						if (model.Size != -1) return string.Format(OutFormat_IdOffsetSize, model.ID, model.Offset, model.Size);
						else return string.Format(OutFormat_IdOffset, model.ID, model.Offset);
					}
					else if (model.Size != -1) return string.Format(OutFormat_IdSize, model.ID, model.Size);
				}
				else
				{
					if (model.Offset != -1)
					{
						if (model.Size != -1) return string.Format(OutFormat_OffsetSize, model.Offset, model.Size);
						else return string.Format(OutFormat_Offset, model.Offset);
					}
					else if (model.Size != -1) return string.Format(OutFormat_Size, model.Size);
				}
			}

			// Returned for any value that is not an ArchiveModel, and when offset and size are
			// both -1, so an ID on its own gives no text.
			return string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
