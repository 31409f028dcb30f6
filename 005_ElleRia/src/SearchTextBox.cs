/*
 * A Control with no logic of its own, whose default style is looked up by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElleRia
{
	public class SearchTextBox : Control
	{
		static SearchTextBox()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchTextBox), new FrameworkPropertyMetadata(typeof(SearchTextBox)));
		}
	}
}
