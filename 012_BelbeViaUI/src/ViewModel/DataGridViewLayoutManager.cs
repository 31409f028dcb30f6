/*
 * Builds Xceed data grid item properties and columns from a named layout description kept in the
 * application settings. A grid's layout is looked up under a key made from the grid name and the
 * navigation context, and falls back to the Default context. Either build method loads it on first
 * use and then keeps it in ViewLayoutInfo. When the settings hold no layout map yet, the map is
 * read from an XML file beside the executing assembly and saved into the settings. SaveLayout
 * writes the current layout back under the same key, and ReloadLayout rereads the persisted
 * settings.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using BelbeVia.UI.View;
using BelbeVia.UI.ViewModel.Properties;
using System.IO;
using System.Reflection;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using BelbeVia.Core;

namespace BelbeVia.UI.ViewModel
{
    public class DataGridViewLayoutManager : DispatcherObject
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public DataGridViewLayoutManager()
        {
            // Both constructors pass through here, so every instance starts with a cell template
            // selector that BuildColumnLayout consults for each visible column; setting it to null
            // turns off per-column templates.
            ColumnTemplateSelector = new DataGridCellTemplateSelector();
        }

        public DataGridViewLayoutManager(string name, NavigationContext context)
            : this()
        {
            Name = name;
            NavigationContext = context;
        }

        public string Name { get; set; }
        public NavigationContext NavigationContext { get; set; }
        /// <summary>
        /// Stays null until LoadViewSettings fills it or a caller assigns it; both build methods
        /// load only when it is null, so once it is set it is reused for every later build.
        /// </summary>
        public GridViewLayoutInfo ViewLayoutInfo { get; set; }

        public DataTemplateSelector ColumnTemplateSelector { get; set; }
        /// <summary>
        /// Resolves ViewLayoutInfo from the settings map, first by the exact name-and-context key
        /// and then, for a non-Default context, by the Default-context key. It throws
        /// ApplicationException when no layout is found.
        /// </summary>
        private void LoadViewSettings()
        {
            if (string.IsNullOrEmpty(Name))
            {
                throw new ApplicationException("Name or Context is empty");
            }

            var context = EnumStringValue.GetEnumStringValue(NavigationContext);

            // For a grid named "Orders" whose context maps to the string "Search", the key is
            // "Orders_Search"; the Default fallback below builds its key the same way with the
            // Default context's string.
            var key = string.Format("{0}_{1}", Name, context);

            // The map is read from the file only when the settings have none; the lock on the
            // shared settings mutex orders this assignment and Save with other code that takes
            // that mutex.
            if (Settings.Default.DefaultViewLayOutSettings == null)
            {
                lock (SettingsUpgradeUtil.SettingsMutex)
                {
                    Settings.Default.DefaultViewLayOutSettings = LoadDefaultViewLayoutSettings();
                    Settings.Default.Save();
                }
            }

            // A missing or unreadable file leaves the map null here, which ends the lookup.
            if (Settings.Default.DefaultViewLayOutSettings == null)
            {
                throw new ApplicationException("Could not load layout");
            }

            if (Settings.Default.DefaultViewLayOutSettings.ContainsKey(key))
            {
                ViewLayoutInfo = Settings.Default.DefaultViewLayOutSettings[key];
            }

            if (ViewLayoutInfo == null)
            {
                // if the context is Default, then we will have to take any view layout dynamically
                // there is no other fall back layout for Default so, there is no point in just 
                // lodaing the default again.

                if (NavigationContext == NavigationContext.Default)
                {
                    throw new ApplicationException(string.Format("Layout for {0}/{1} not found", Name, context));
                }

                // for non-default view, we will fall back on Default layout
                var defaultKey = string.Format("{0}_{1}", Name, EnumStringValue.GetEnumStringValue(NavigationContext.Default));

                if (Settings.Default.DefaultViewLayOutSettings.ContainsKey(defaultKey))
                {
                    ViewLayoutInfo = Settings.Default.DefaultViewLayOutSettings[defaultKey];
                }

                // Still null means neither the exact key nor the Default key is in the map.
                if (ViewLayoutInfo == null)
                {
                    throw new ApplicationException(string.Format("Layout {0}/{1} or {0}/{2} not found",
                        Name, EnumStringValue.GetEnumStringValue(NavigationContext.Default), NavigationContext));
                }
            }
        }

        /// <summary>
        /// Returns null if the file is absent or cannot be read or deserialized; read errors are
        /// logged, and nothing is cached, so a later run tries the file again.
        /// </summary>
        public ViewLayoutInfoMap LoadDefaultViewLayoutSettings()
        {
            ViewLayoutInfoMap viewInfoMap = null;

            // The file name comes from the settings and is resolved against the folder holding the
            // executing assembly, not the current working directory.
            Assembly hostAssembly = Assembly.GetExecutingAssembly();
            string path = Path.GetDirectoryName(hostAssembly.Location);
            string layoutFile = Path.Combine(path, Settings.Default.DefaultViewLayoutSettingFile);
            if (File.Exists(layoutFile))
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(ViewLayoutInfoMap));
                    // DTDs are rejected and no resolver is set, so the reader neither expands DTD
                    // entities nor fetches external content while parsing.
                    var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (var stream = File.OpenRead(layoutFile))
                    using (var reader = XmlReader.Create(stream, readerSettings))
                    {
                        // The as cast yields null when the deserialized root is not a
                        // ViewLayoutInfoMap, which callers treat the same as a missing file.
                        viewInfoMap = serializer.Deserialize(reader) as ViewLayoutInfoMap;
                    }
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Error attempting to load the Default View Layout Settings from {0}:\n{1}", layoutFile, ex.Message);
                    viewInfoMap = null;
                }
            }

            return viewInfoMap;
        }

        public void SaveLayout()
        {

            try
            {
                if (string.IsNullOrEmpty(Name))
                {
                    throw new ApplicationException("Name or Context is empty");
                }

                var context = EnumStringValue.GetEnumStringValue(NavigationContext);

                var key = string.Format("{0}_{1}", Name, context);
                // Only a key already in the map is overwritten; a layout whose key is absent is
                // not added, yet Save still runs. Any exception, including the one for an empty
                // Name, is logged and swallowed, so callers get no failure signal.
                lock (SettingsUpgradeUtil.SettingsMutex)
                {
                    if (Settings.Default.DefaultViewLayOutSettings.ContainsKey(key))
                    {
                        Settings.Default.DefaultViewLayOutSettings[key] = ViewLayoutInfo;
                    }
                    Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                // will log to log4net
                log.ErrorFormat("Error attempting to save the Default View Layout Settings from DataGridViewLayoutManager:\n{0}", ex.Message);
            }
        }

        public void ReloadLayout()
        {
            // Rereads the persisted settings but leaves ViewLayoutInfo as it is, so later builds
            // keep the layout already loaded unless it is cleared.
            Settings.Default.Reload();
        }

        /// <summary>
        /// Will create and load the ItemProperties from the ViewLayoutInfo
        /// descriptor
        /// </summary>
        /// <param name="virCollectionView"></param>
        public void BuildViewLayout(
            Xceed.Wpf.DataGrid.DataGridVirtualizingCollectionView virCollectionView)
        {
            // A null view is ignored before any layout is loaded, so no exception can come from a
            // missing layout in that case.
            if (virCollectionView == null)
            {
                return;
            }

            if (ViewLayoutInfo == null)
            {
                LoadViewSettings();
            }

            if (ViewLayoutInfo == null || ViewLayoutInfo.ViewItems == null)
            {
                throw new ApplicationException("No layout information to build view");
            }

            // Existing properties are cleared first so a repeat call replaces rather than appends;
            // every view item gets a property, visible or not.
            virCollectionView.ItemProperties.Clear();
            foreach (var viewItem in ViewLayoutInfo.ViewItems)
            {
                var itemProp = new Xceed.Wpf.DataGrid.DataGridItemProperty();
                itemProp.Name = viewItem.Name;
                itemProp.ValuePath = viewItem.ValuePath;
                // The layout's DataType member is not a Type itself; its Type property supplies
                // the CLR type given to the grid.
                itemProp.DataType = viewItem.DataType.Type;
                itemProp.IsReadOnly = viewItem.IsReadOnly;
                itemProp.CalculateDistinctValues = viewItem.CalculateDistinctValues;
                itemProp.Title = viewItem.Title;
                virCollectionView.ItemProperties.Add(itemProp);
            }
        }

        /// <summary>
        /// Will create and load teh columns into teh DataGridControls.  This should
        /// really be done using a ColumnItemsSource but there are some issues with getting
        /// that dynamic - so, for now, manually add them
        /// </summary>
        /// <param name="dataGrid"></param>
        public void BuildColumnLayout(
            Xceed.Wpf.DataGrid.DataGridControl dataGrid)
        {
            if (dataGrid == null)
            {
                return;
            }

            if (ViewLayoutInfo == null)
            {
                LoadViewSettings();
            }

            if (ViewLayoutInfo == null || ViewLayoutInfo.ViewItems == null)
            {
                throw new ApplicationException("No layout information to build view");
            }

            // Clearing first makes a rebuild replace the columns instead of adding duplicates.
            dataGrid.Columns.Clear();

            foreach (var viewItem in ViewLayoutInfo.ViewItems)
            {
                // Hidden items still have item properties from BuildViewLayout but get no column.
                if (viewItem.IsVisible)
                {
                    var col = new Xceed.Wpf.DataGrid.Column();
                    // FieldName matches the item property Name set in BuildViewLayout, which ties
                    // this column to that property.
                    col.FieldName = viewItem.Name;
                    col.Title = viewItem.Title;
                    col.AllowSort = viewItem.AllowSort;

                    if (ColumnTemplateSelector != null)
                    {
                        // The lookup key joins the layout name and the item name, so layout
                        // "Orders" and item "Total" give "Orders_Total". It is passed as the item
                        // with no container, and a null result keeps the grid's default cell
                        // content.
                        var key = string.Format("{0}_{1}", ViewLayoutInfo.Name, viewItem.Name);
                        var template = ColumnTemplateSelector.SelectTemplate(key, null);
                        if (template != null)
                        {
                            col.CellContentTemplate = template;
                        }
                    }

                    dataGrid.Columns.Add(col);
                }
            }
        }
    }
}
