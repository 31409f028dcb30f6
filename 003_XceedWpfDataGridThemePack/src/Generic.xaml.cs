/*
 * Gathers every Metro theme dictionary into one ResourceDictionary. The constructor merges each
 * entry already in MetroThemeResourceDictionaryBase.Themes, then registers a weak listener on that
 * collection so dictionaries registered later are merged as well. Because the listener is weak,
 * the static collection does not keep this dictionary alive.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using Xceed.Wpf.DataGrid.Markup;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid.ThemePack
{
    public partial class Generic : ResourceDictionary, IWeakEventListener
    {
        public Generic()
        {
            var allMetroThemes = MetroThemeResourceDictionaryBase.Themes;
            if (allMetroThemes == null)
            {
                return;
            }

            // UpdateResources adds to Themes under this same SyncRoot, so the list cannot change
            // while it is being copied.
            lock (((ICollection)allMetroThemes).SyncRoot)
            {
                var mergedDictionaries = this.MergedDictionaries;
                foreach (var theme in allMetroThemes)
                {
                    mergedDictionaries.Add(theme);
                }
            }

            CollectionChangedEventManager.AddListener(allMetroThemes, this);
        }

        private void OnThemesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add is handled; other actions leave the merged dictionaries as they are.
            // Contains prevents a duplicate when the constructor already merged the theme.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                var mergedDictionaries = this.MergedDictionaries;
                lock (((ICollection)mergedDictionaries).SyncRoot)
                {
                    foreach (MetroThemeResourceDictionaryBase newTheme in e.NewItems)
                    {
                        if (!mergedDictionaries.Contains(newTheme))
                        {
                            mergedDictionaries.Add(newTheme);
                        }
                    }
                }
            }
        }

        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (typeof(CollectionChangedEventManager) == managerType)
            {
                // Events from any other collection are ignored but still reported as handled.
                if (sender == MetroThemeResourceDictionaryBase.Themes)
                {
                    this.OnThemesCollectionChanged(sender, (NotifyCollectionChangedEventArgs)e);
                }

                return true;
            }

            return false;
        }
    }
}
