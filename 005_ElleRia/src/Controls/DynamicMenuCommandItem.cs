/*
 * A MenuItem whose IsSeparator dependency property is true exactly when its DataContext is a
 * Utils.SeparatorDynamicCommand, so a style or template can switch its look on that flag. The
 * static constructor registers the property and ties the default style to this type.
 * OnApplyTemplate sets the first value and subscribes to DataContextChanged so later context swaps
 * update it. Unloaded detaches both handlers.
 */
using Microsoft.Win32;

using System.Windows;
using System.Windows.Controls;

namespace ElleRia.Controls
{
    public class DynamicMenuCommandItem : MenuItem
    {
        
        static DynamicMenuCommandItem ()
        {
			// Registered in the static constructor so the field is set before any instance exists;
			// the default is false until a DataContext is checked.
			DynamicMenuCommandItem.IsSeparatorProperty = DependencyProperty.Register("IsSeparator", typeof(bool), typeof(DynamicMenuCommandItem), new UIPropertyMetadata(false));
            
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DynamicMenuCommandItem), new FrameworkPropertyMetadata(typeof(DynamicMenuCommandItem)));
        }
		
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			this.Unloaded += new RoutedEventHandler(DynamicMenuItem_Unloaded);
			
			// The change handler only sees later changes, so the context already present when the
			// template is applied has to be checked here.
			this.IsSeparator = (this.DataContext as Utils.SeparatorDynamicCommand) != null;
			
			this.DataContextChanged += new DependencyPropertyChangedEventHandler(DynamicMenuCommandItem_DataContextChanged);
		}

		private void DynamicMenuCommandItem_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Utils.SeparatorDynamicCommand sdc = e.NewValue as Utils.SeparatorDynamicCommand;
			this.IsSeparator = sdc != null;
		}
		
		public bool IsSeparator
		{
			get { return (bool)this.GetValue(IsSeparatorProperty); }
            set { this.SetValue(IsSeparatorProperty, value); }
		}
		// Using a DependencyProperty as the backing store for IsSeparator.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty IsSeparatorProperty;
		
        private void DynamicMenuItem_Unloaded (object sender, RoutedEventArgs e)
        {
            // Removing with a fresh delegate works because delegates compare equal when they have
            // the same target and method.
            this.DataContextChanged -= new DependencyPropertyChangedEventHandler(DynamicMenuCommandItem_DataContextChanged);
            this.Unloaded -= new RoutedEventHandler(DynamicMenuItem_Unloaded);
        }

    }
}
