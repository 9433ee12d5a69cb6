/*
 * A lookless control: its look comes from the default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace DS3Explore.Controls
{
	class RowExpander : Control
	{
		static RowExpander()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(RowExpander), new FrameworkPropertyMetadata(typeof(RowExpander)));
		}
	}
}
