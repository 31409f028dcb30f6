/*
 * Tracks through IsEditing whether its content is being edited, starts an edit from Enter, F2 or a
 * double-click, and ends it from Enter, Escape or, optionally, focus loss. The static constructor
 * registers every dependency property and the routed event before any instance exists, and
 * OnApplyTemplate attaches the input handlers. Starting goes through TryEdit, which sets IsEditing
 * only once the control holds focus. Finishing goes through OnEditFinished, which defers its work
 * to the dispatcher, raises EditFinished, runs the optional command and clears IsEditing last.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Threading;
using ElleRia.Utils.Commands;

namespace ElleRia.Controls
{
    public class EditContentControl : ContentControl, ICommandSource
    {
        public static readonly DependencyProperty PresentingTemplateProperty;
        public static readonly DependencyProperty EditingTemplateProperty;
        public static readonly DependencyProperty IsEditingProperty;
        public static readonly DependencyProperty IsReadOnlyProperty;
        public static readonly DependencyProperty CommandProperty;
        public static readonly DependencyProperty CommandParameterProperty;

        /// <summary>
        /// Defaults: FinishEditOnLostFocus, LoseFocusCancels, IsEditing and IsReadOnly start false,
        /// RequireFocusForClickToEdit starts true, and the templates, Command and CommandParameter
        /// start null.
        /// </summary>
        static EditContentControl()
        {
            FinishEditOnLostFocusProperty = DependencyProperty.Register("FinishEditOnLostFocus", typeof(bool), typeof(EditContentControl), new UIPropertyMetadata(false));
            EditFinishedEvent = EventManager.RegisterRoutedEvent("EditFinished", RoutingStrategy.Bubble, typeof(RoutedCancelEventHandler), typeof(EditContentControl));
            LoseFocusCancelsProperty = DependencyProperty.Register("LoseFocusCancels", typeof(bool), typeof(EditContentControl), new UIPropertyMetadata(false));
            RequireFocusForClickToEditProperty = DependencyProperty.Register("RequireFocusForClickToEdit", typeof(bool), typeof(EditContentControl), new UIPropertyMetadata(true));
            PresentingTemplateProperty = DependencyProperty.Register("PresentingTemplate", typeof(DataTemplate), typeof(EditContentControl), new UIPropertyMetadata(null));
            EditingTemplateProperty = DependencyProperty.Register("EditingTemplate", typeof(DataTemplate), typeof(EditContentControl), new UIPropertyMetadata(null));
            IsEditingProperty = DependencyProperty.Register("IsEditing", typeof(bool), typeof(EditContentControl), new UIPropertyMetadata(false));
            IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(EditContentControl), new UIPropertyMetadata(false));
            CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(EditContentControl), new UIPropertyMetadata(null));
            CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(Object), typeof(EditContentControl), new UIPropertyMetadata(null));
            // Points the default style key at this type, so WPF looks up the theme style keyed on
            // EditContentControl instead of the ContentControl one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditContentControl), new FrameworkPropertyMetadata(typeof(EditContentControl)));
        }

        public override void OnApplyTemplate()
        {
            // Handlers are attached here rather than in a constructor, so keyboard, double-click
            // and focus behaviour begin only once a template has been applied.
            MouseDoubleClick += new MouseButtonEventHandler(EditContentControl_MouseDoubleClick);
            KeyUp += new KeyEventHandler(EditContentControl_KeyUp);
            LostFocus += new RoutedEventHandler(EditContentControl_LostFocus);
            base.OnApplyTemplate();
        }

        public static readonly DependencyProperty FinishEditOnLostFocusProperty;

        /// <summary>
        /// Gets or sets a value indicating whether the editor will finish editing (calling OnEditFinished) whenever the control loses focus.
        /// </summary>
        /// <value><c>true</c> if [finish edit on lost focus]; otherwise, <c>false</c>.</value>
        public bool FinishEditOnLostFocus
        {
            get { return (bool)GetValue(FinishEditOnLostFocusProperty); }
            set { SetValue(FinishEditOnLostFocusProperty, value); }
        }

        /// <summary>
        /// LostFocus is a bubbling routed event, so it also arrives when a child inside the content
        /// loses focus; the focus-within check below separates that from focus truly leaving.
        /// LoseFocusCancels picks whether the edit ends as a commit (false) or a cancel (true).
        /// </summary>
        private void EditContentControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // With FinishEditOnLostFocus at its default false, losing focus never ends an edit.
            if (!FinishEditOnLostFocus || !IsEditing)
                return;

            // Under certain situations, ie. if your focus disappears and later returns, LostFocus may be called.
            // This would be an undesireable result because of all of the operations associated with LostFocus
            // when editing or committing changes.
            // This control uses KeyboardFocusWithin to determine if the control really did lose focus.
            if (!IsKeyboardFocusWithin)
                OnEditFinished(LoseFocusCancels);
        }

        public static readonly RoutedEvent EditFinishedEvent;

        public event RoutedCancelEventHandler EditFinished
        {
            add { AddHandler(EditFinishedEvent, value); }
            remove { RemoveHandler(EditFinishedEvent, value); }
        }

        /// <summary>
        /// Commit path: finishes the edit with cancel set to false.
        /// </summary>
        protected void OnEditFinished()
        {
            OnEditFinished(false);
        }

        protected void OnEditFinished(bool cancel)
        {
            // The work is queued on the dispatcher rather than run inline, so it happens after the
            // current input event finishes. IsEditing is re-checked when the delegate runs and
            // cleared at its end, so several queued requests, e.g. Enter followed by focus loss,
            // raise EditFinished only once: the first clears IsEditing and the second returns
            // early.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    if (!IsEditing)
                        return;

                    RoutedCancelEventArgs args = new RoutedCancelEventArgs(EditFinishedEvent, cancel);
                    // EditFinished handlers run before the command, while IsEditing is still true.
                    RaiseEvent(args);

                    // The command runs only if CanExecute accepts the current CommandParameter; a
                    // refusal still ends editing below.
                    if (Command != null && Command.CanExecute(CommandParameter))
                    {
                        // Only an ICancelableCommand learns whether this was a cancel; any other
                        // command is executed the same way for Escape as for Enter.
                        if (Command is ICancelableCommand)
                        {
                            ICancelableCommand cmd = (ICancelableCommand)this.Command;
                            cmd.Cancelled = cancel;
                            cmd.Execute(CommandParameter);
                        }
                        else
                        {
                            Command.Execute(CommandParameter);
                        }
                    }
                    // Cleared last, on both commit and cancel, and also when there is no command.
                    IsEditing = false;
                }
                ));
        }

        private void EditContentControl_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Enter toggles: while editing it commits, otherwise it tries to start an edit.
                case Key.Enter:
                    if (IsEditing)
                        OnEditFinished();
                    else
                        TryEdit();
                    e.Handled = true;
                    break;
                case Key.Escape:
                    // Escape always queues a cancel; when not editing, the deferred delegate finds
                    // IsEditing false and does nothing.
                    OnEditFinished(true);
                    e.Handled = true;
                    break;
                case Key.F2:
                    if(!IsEditing)
                        TryEdit();
                    e.Handled = true;
                    break;
                // Other keys stay unhandled, so they keep routing to other handlers.
                default:
                
                break;
            }
        }

        /// <summary>
        /// Entering edit mode needs focus first. With RequireFocusForClickToEdit true (the
        /// default), an unfocused control only takes focus on the first attempt and enters editing
        /// on the next, e.g. a first double-click focuses and a second one edits. With it false,
        /// Focus() is called up front, so one attempt can go straight to editing if focus is
        /// granted.
        /// </summary>
        private void TryEdit()
        {
            if (IsEditing || IsReadOnly)
                return;

            if (!RequireFocusForClickToEdit)
            {
                Focus();
            }

            if (IsFocused)
            {
                IsEditing = true;
            }
            else
            {
                Focus();
            }
        }

        private void EditContentControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The double-click is marked handled even when the control is read-only, so it stops
            // here either way.
            e.Handled = true;
            if (!IsReadOnly)
                TryEdit();
        }

        public static readonly DependencyProperty LoseFocusCancelsProperty;

        /// <summary>
        /// Consulted only by the lost-focus handler, as the cancel flag passed to OnEditFinished.
        /// </summary>
        public bool LoseFocusCancels
        {
            get { return (bool)GetValue(LoseFocusCancelsProperty); }
            set { SetValue(LoseFocusCancelsProperty, value); }
        }

        public static readonly DependencyProperty RequireFocusForClickToEditProperty;

        public bool RequireFocusForClickToEdit
        {
            get { return (bool)GetValue(RequireFocusForClickToEditProperty); }
            set { SetValue(RequireFocusForClickToEditProperty, value); }
        }

        public DataTemplate PresentingTemplate
        {
            get { return (DataTemplate)GetValue(PresentingTemplateProperty); }
            set { SetValue(PresentingTemplateProperty, value); }
        }

        public DataTemplate EditingTemplate
        {
            get { return (DataTemplate)GetValue(EditingTemplateProperty); }
            set { SetValue(EditingTemplateProperty, value); }
        }

        /// <summary>
        /// Within this class it is set true only by TryEdit and false only by the deferred finish
        /// in OnEditFinished; bindings or callers can also set it directly.
        /// </summary>
        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        /// <summary>
        /// Blocks entering edit mode through TryEdit, but does not end an edit already in progress.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// Passed to both CanExecute and Execute when an edit finishes.
        /// </summary>
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public IInputElement CommandTarget { get; set; }
    }
}
