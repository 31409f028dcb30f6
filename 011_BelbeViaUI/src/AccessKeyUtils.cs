/*
 * Adds an attached bool property that makes an element an access-key scope. Setting it true
 * registers an AccessKeyPressed handler on that element, and that handler claims the scope. Access
 * keys pressed while focus is inside then resolve only among that element's descendants.
 */
using System.Windows;
using System.Windows.Input;

namespace BelbeVia.UI
{
  /// <summary>
  /// Utilities for scoping access keys. 
  /// When a control is marked as IsAccessKeyBoundary, any focused 
  /// child with its own AccessKeys will override parent keys.
  /// </summary>
    public static class AccessKeyUtils
        {
            public static readonly DependencyProperty IsAccessKeyBoundaryProperty =
                DependencyProperty.RegisterAttached("IsAccessKeyBoundary", typeof(bool), typeof(AccessKeyUtils),
            new UIPropertyMetadata(false, HandleIsAccessKeyBoundaryPropertyChanged));

            public static bool GetIsAccessKeyBoundary(DependencyObject obj)
            {
                return (bool)obj.GetValue(IsAccessKeyBoundaryProperty);
            }

            public static void SetIsAccessKeyBoundary(DependencyObject obj, bool value)
            {
                obj.SetValue(IsAccessKeyBoundaryProperty, value);
            }

            private static void HandleIsAccessKeyBoundaryPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
            {
                // Change callbacks run only when the value actually changes, so the handler is
                // added once when the value becomes true and removed when it becomes false.
                if (args.NewValue.Equals(true))
                {
                    AccessKeyManager.AddAccessKeyPressedHandler(sender, HandleAccessKeyPressed);
                }
                else
                {
                    AccessKeyManager.RemoveAccessKeyPressedHandler(sender, HandleAccessKeyPressed);
                }
            }

            private static void HandleAccessKeyPressed(object sender, AccessKeyPressedEventArgs args)
            {
                if (GetIsAccessKeyBoundary(sender as DependencyObject))
                {
                    // Setting the boundary as the scope limits key matching to its subtree, and
                    // marking the event handled stops outer boundaries from widening it.
                    args.Scope = sender;
                    args.Handled = true;
                }
            }
        }
}
