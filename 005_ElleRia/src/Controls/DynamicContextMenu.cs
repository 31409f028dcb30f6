/*
 * Context menu whose entries are rebuilt each time it opens: it shows a loading placeholder at
 * once, collects commands from its Manager on a background worker, and swaps them in when the
 * worker finishes. The worker handlers are attached on Loaded and removed on Unloaded, so a load
 * only reaches the menu while it is in the visual tree. Commands are wrapped in menu item
 * containers, and closing drops the list so the next open starts fresh.
 */
#region #USINGS

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ElleRia.Utils;

#endregion

namespace ElleRia.Controls
{
    public class DynamicContextMenu : ContextMenu
    {
        /// <summary>
        /// One worker is reused for every open, so at most one load runs at a time.
        /// </summary>
        BackgroundWorker asyncLoader = new BackgroundWorker();

        /// <summary>
        /// Changes go through the static callback to the instance OnManagerChanged.
        /// </summary>
        public static readonly DependencyProperty ManagerProperty =
            DependencyProperty.Register("Manager",
            typeof(IDynamicCommandManager),
            typeof(DynamicContextMenu),
            new UIPropertyMetadata(null, new PropertyChangedCallback(OnManagerChanged))
        );

        static DynamicContextMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DynamicContextMenu), new FrameworkPropertyMetadata(typeof(DynamicContextMenu)));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DynamicMenuCommandItem();
        }

        /// <summary>
        /// Commands arrive as plain objects and each gets a DynamicMenuCommandItem container, while
        /// ready-made items and separators are shown as they are.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return ((item is DynamicMenuCommandItem) || (item is Separator));
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Loaded += new RoutedEventHandler(DynamicContextMenu_Loaded);
            Unloaded += new RoutedEventHandler(DynamicContextMenu_Unloaded);
        }

        void DynamicContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            asyncLoader.DoWork += new DoWorkEventHandler(asyncLoader_DoWork);
            asyncLoader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(asyncLoader_RunWorkerCompleted);
        }
        void DynamicContextMenu_Unloaded(object sender, RoutedEventArgs e)
        {
            asyncLoader.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(asyncLoader_RunWorkerCompleted);
            asyncLoader.DoWork -= new DoWorkEventHandler(asyncLoader_DoWork);
        }

        public IDynamicCommandManager Manager
        {
            get { return (IDynamicCommandManager)GetValue(ManagerProperty); }
            set { SetValue(ManagerProperty, value); }
        }

        public static void OnManagerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            DynamicContextMenu menu = (DynamicContextMenu)sender;
            menu.OnManagerChanged(args);
        }

        public void OnManagerChanged(DependencyPropertyChangedEventArgs args)
        {

        }


        protected override void OnOpened(RoutedEventArgs e)
        {
            // Items set directly must be cleared first, because WPF refuses an ItemsSource while
            // Items holds entries of its own.
            if (Items != null && ItemsSource == null)
            {
                Items.Clear();
            }

            ItemsSource = new ObservableCollection<object>
            {
                new LoadingDynamicCommand()
            };

            // If an earlier load is still running, no new one is started, and that earlier result
            // replaces this placeholder instead.
            if (!asyncLoader.IsBusy)
            {
                // Manager is read here on the UI thread and passed in, because the dependency
                // property can't be read from the worker thread.
                asyncLoader.RunWorkerAsync(Manager);
            }
            base.OnOpened(e);
        }

        void asyncLoader_DoWork(object sender, DoWorkEventArgs e)
        {
            ObservableCollection<object> items = new ObservableCollection<object>();

            // Only the concrete DynamicCommandManager is accepted, so null or any other
            // IDynamicCommandManager yields a single info line.
            DynamicCommandManager manager = e.Argument as DynamicCommandManager;
            if (manager == null)
            {
                items.Add(new InfoTextDynamicCommand("Dynamic Command Manager not available to Build Menu"));
                e.Result = items;
                return;
            }

            List<IDynamicCommand> cmds;
            // Groups come in enum value order, and each non-empty group is followed by a
            // separator.
            foreach (DynamicCommandMinorGroup minor in Enum.GetValues(typeof(DynamicCommandMinorGroup)))
            {
                cmds = manager.GetDynamicCommands(minor);
                if (cmds.Count >= 1)
                {
                    foreach (IDynamicCommand cmd in cmds)
                    {
                        items.Add(cmd);
                    }
                    items.Add(new SeparatorDynamicCommand());
                }
            }

            // Drops the trailing separator: for example, Open with 2 commands and Copy with 1
            // gives o1, o2, sep, c1, sep, which is trimmed to 4 items.
            if (items.Count > 0)
            {
                items.RemoveAt(items.Count - 1);
            }

            e.Result = items;
        }

        void asyncLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Result is read only when Error is null, since reading it after a worker exception
            // rethrows, so errors and empty lists both fall back to the empty placeholder.
            ObservableCollection<object> items = e.Error == null ? e.Result as ObservableCollection<object> : null;
            if (items == null || items.Count <= 0)
            {
                ItemsSource = new List<object>() { new EmptyDynamicCommand() };
                return;
            }

            ItemsSource = items;
        }

        protected override void OnClosed(RoutedEventArgs e)
        {
            // Clearing the source empties the menu, so stale commands never show on the next open.
            ItemsSource = null;
            base.OnClosed(e);
        }

    }
}
