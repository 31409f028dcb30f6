/*
 * Turns a color mode and an accent brush into a tree of shared, merged style dictionaries, and
 * keeps a process-wide registry of the theme dictionaries built. UpdateResources empties the
 * dictionary, settles on one accent brush, and then Prepare builds the tree depth first from
 * ImplicitStyle or ExplicitStyle. Built dictionaries sit in a weak cache keyed by brush, color
 * mode and type, so themes with equal settings merge the same instances. AccentBrushes hands out
 * one frozen brush per color, which is what lets those keys match.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows;

namespace Xceed.Wpf.DataGrid.ThemePack
{
    public abstract class MetroThemeResourceDictionaryBase : ThemeResourceDictionary
    {
        /// <summary>
        /// Caller's brush, or one derived from AccentColor. For a SolidColorBrush, the merged tree
        /// gets the cached brush of the same color instead of this instance.
        /// </summary>
        private Brush m_accentBrush;
        private MetroAccentColor m_accentColor;
        private readonly ColorMode m_colorMode;
        /// <summary>
        /// Re-entrancy guard. UpdateResources assigns AccentBrush, whose setter calls
        /// UpdateResources again; while this flag is set, that inner call returns at once.
        /// </summary>
        private bool m_isUpdatingResources;

        /// <summary>
        /// Both constructors run a full UpdateResources, so a new instance is already filled and
        /// registered in Themes when construction ends.
        /// </summary>
        protected MetroThemeResourceDictionaryBase( ColorMode colorMode )
        {
            m_colorMode = colorMode;
            this.UpdateResources();
        }

        protected MetroThemeResourceDictionaryBase( Brush accentBrush, ColorMode colorMode )
        {
            m_colorMode = colorMode;

            m_accentBrush = accentBrush;
            this.UpdateResources();
        }

        public Brush AccentBrush
        {
            get
            {
                return m_accentBrush;
            }
            set
            {
                // Only the same instance returns early here; a different brush, even one of the
                // same color, triggers a full rebuild.
                if (value == m_accentBrush )
                    return;

                m_accentBrush = value;
                this.UpdateResources();
            }
        }

        public MetroAccentColor AccentColor
        {
            get { return m_accentColor; }
            set
            {
                if( value == m_accentColor )
                    return;

                m_accentColor = value;
                // The brush derived from the new color goes through the AccentBrush setter, which
                // rebuilds the resources when the brush instance changes.
                AccentBrush = this.GetAccentBrushFromAccentColor();
            }
        }

        /// <summary>
        /// Used when AccentColor has no entry in the AccentBrushes switch.
        /// </summary>
        protected virtual MetroAccentColor DefaultAccentColor
        {
            get
            {
                return MetroAccentColor.Blue;
            }
        }

        internal ColorMode ColorMode
        {
            get
            {
                return m_colorMode;
            }
        }

        protected override void UpdateResources()
        {
            if (m_isUpdatingResources)
            {
                return;
            }

            try
            {
                m_isUpdatingResources = true;

                // Clearing both the own entries and the merged dictionaries keeps a rebuild from
                // stacking a second tree on top of the first.
                lock (((ICollection)this).SyncRoot)
                {
                    lock (((ICollection)this.MergedDictionaries).SyncRoot)
                    {
                        this.Clear();
                        this.MergedDictionaries.Clear();
                    }
                }

                // Don't include a check for m_accentColor != MetroAccentColor.None.
                // There are situations where the user specifies a value for the Accent color
                // and a brush for the Accent Brush. Keeping the brush allows to update the
                // styles even if the accent color is set to something other than none.
                Brush accentBrush;
                if (this.AccentBrush == null)
                {
                    accentBrush = this.GetAccentBrushFromAccentColor();
                    // The setter's nested UpdateResources call is absorbed by the guard.
                    this.AccentBrush = accentBrush;
                }
                else
                {
                    // A SolidColorBrush is swapped for the shared frozen brush of its Color. Two
                    // themes given separate brushes of one color then build equal DependencyKeys
                    // and reuse the same cached dictionaries. Other brush types are used as given.
                    accentBrush = this.GetCacheAccentBrush(this.AccentBrush);
                }

                // Implicit mode roots the tree at ImplicitStyle, whose own dependency is
                // ExplicitStyle; any other mode roots it at ExplicitStyle.
                if (this.StyleUsageMode == StyleUsageMode.Implicit)
                {
                    Prepare(MetroThemeResourceDictionaryBase.ImplicitStyleDependencies, accentBrush, this.ColorMode, this);
                }
                else
                {
                    Prepare(MetroThemeResourceDictionaryBase.ExplicitStyleDependencies, accentBrush, this.ColorMode, this);
                }

                // Generic listens to Themes and merges each new entry. Contains keeps later
                // rebuilds from adding this dictionary again.
                var themes = MetroThemeResourceDictionaryBase.Themes;
                lock (((ICollection)themes).SyncRoot)
                {
                    if (!themes.Contains(this))
                        themes.Add(this);
                }
            }
            finally
            {
                // Cleared in finally, so an exception during Prepare does not cause every later
                // update to be skipped.
                m_isUpdatingResources = false;
            }
        }

        private static void Prepare(Type[] dependencies, Brush accentBrush, ColorMode colorMode, ResourceDictionary owner)
        {
            if (dependencies == null || dependencies.Length == 0)
                return;

            // The color mode is the single constructor argument Activator passes to every type in
            // the tree.
            Prepare(dependencies, accentBrush, colorMode, new object[] { colorMode }, owner);
        }

        /// <summary>
        /// Merges one dictionary per dependency type into owner, recursing so that each new
        /// dictionary gets its own dependencies first. For an ImplicitStyle root the nesting is
        /// ImplicitStyle, then ExplicitStyle inside it, then AllControlsResourceDictionary, then
        /// the Light or Dark Brushes.
        /// </summary>
        private static void Prepare(Type[] dependencies, Brush accentBrush, ColorMode colorMode, object[] resourceParameter, ResourceDictionary owner)
        {
            if (dependencies == null || dependencies.Length == 0)
                return;

            foreach (Type dependencyType in dependencies)
            {
                MetroStyleBase dependency = null;
                var key = new DependencyKey(accentBrush, colorMode, dependencyType);

                if (!MetroThemeResourceDictionaryBase.DependencyCache.TryGetStyle(key, out dependency))
                {
                    // Each type needs a public constructor taking one ColorMode and must derive
                    // from MetroStyleBase; otherwise creation or the cast throws.
                    dependency = (MetroStyleBase)Activator.CreateInstance(dependencyType, resourceParameter);
                    Prepare(dependency.Dependencies, accentBrush, colorMode, resourceParameter, dependency);

                    // Every dictionary in the tree gets its own entry for the brush, replacing any
                    // earlier one; ImplicitStyle.AccentBrush reads it from there.
                    dependency.EnsureResource(MetroAccentColorBrushKey, accentBrush);

                    // Runs last, so the XAML loaded here sits in a dictionary that already holds
                    // its merged dependencies and the brush entry.
                    dependency.Initialize();
                    // If another thread has cached a live dictionary for the same key in the
                    // meantime, that one is returned and the dictionary just built is dropped.
                    dependency = MetroThemeResourceDictionaryBase.DependencyCache.AddStyle(key, dependency);
                }

                // A cached dictionary may already be merged into other owners, and the same
                // instance is then shared among them.
                lock (((ICollection)owner.MergedDictionaries).SyncRoot)
                {
                    owner.MergedDictionaries.Add(dependency);
                }
            }
        }

        /// <summary>
        /// A color that the switch does not map returns null, and DefaultAccentColor is used
        /// instead.
        /// </summary>
        private Brush GetAccentBrushFromAccentColor()
        {
            var color = AccentBrushes.GetBrushFromColor(this.AccentColor);
            if (color != null)
                return color;

            return AccentBrushes.GetBrushFromColor(this.DefaultAccentColor);
        }

        private Brush GetCacheAccentBrush(Brush brush)
        {
            SolidColorBrush colorBrush = brush as SolidColorBrush;
            if (colorBrush == null)
                return brush;

            return MetroThemeResourceDictionaryBase.AccentBrushes.GetBrushFromColor(colorBrush.Color);
        }

        /// <summary>
        /// Key under which every dictionary in a prepared tree stores the accent brush.
        /// </summary>
        internal static readonly string MetroAccentColorBrushKey = "MetroAccentColorBrush";
        /// <summary>
        /// Process-wide registry filled by UpdateResources and read by Generic; both sides lock its
        /// ICollection.SyncRoot.
        /// </summary>
        internal static readonly ObservableCollection<MetroThemeResourceDictionaryBase> Themes = new ObservableCollection<MetroThemeResourceDictionaryBase>();
        private static readonly Type[] ImplicitStyleDependencies = new Type[] { typeof(ImplicitStyle) };
        private static readonly Type[] ExplicitStyleDependencies = new Type[] { typeof(ExplicitStyle) };

        /// <summary>
        /// Process-wide cache holding one frozen SolidColorBrush per Color. A given color yields
        /// the same instance on every call, which DependencyKey equality depends on.
        /// </summary>
        private static class AccentBrushes
        {
            /// <summary>
            /// Maps each named accent color to a fixed ARGB value and then to the shared brush for
            /// that value; values outside the switch return null.
            /// </summary>
            public static SolidColorBrush GetBrushFromColor(MetroAccentColor color)
            {
                switch (color)
                {
                    case MetroAccentColor.Blue:
                        return GetBrushFromColor(Color.FromArgb(255, 38, 115, 236));

                    case MetroAccentColor.Brown:
                        return GetBrushFromColor(Color.FromArgb(255, 99, 47, 0));

                    case MetroAccentColor.DarkRed:
                        return GetBrushFromColor(Color.FromArgb(255, 176, 30, 0));

                    case MetroAccentColor.DarkSlateBlue:
                        return GetBrushFromColor(Color.FromArgb(255, 70, 23, 180));

                    case MetroAccentColor.DarkTurquoise:
                        return GetBrushFromColor(Color.FromArgb(255, 86, 197, 255));

                    case MetroAccentColor.DarkViolet:
                        return GetBrushFromColor(Color.FromArgb(255, 114, 0, 172));

                    case MetroAccentColor.DarkYellow:
                        return GetBrushFromColor(Color.FromArgb(255, 225, 183, 0));

                    case MetroAccentColor.DeepPink:
                        return GetBrushFromColor(Color.FromArgb(255, 255, 29, 119));

                    case MetroAccentColor.DeepSkyBlue:
                        return GetBrushFromColor(Color.FromArgb(255, 31, 174, 255));

                    case MetroAccentColor.Gold:
                        return GetBrushFromColor(Color.FromArgb(255, 244, 179, 0));

                    case MetroAccentColor.Green:
                        return GetBrushFromColor(Color.FromArgb(255, 25, 153, 0));

                    case MetroAccentColor.LightGreen:
                        return GetBrushFromColor(Color.FromArgb(255, 120, 186, 0));

                    case MetroAccentColor.LightSalmon:
                        return GetBrushFromColor(Color.FromArgb(255, 255, 152, 29));

                    case MetroAccentColor.LightSeaGreen:
                        return GetBrushFromColor(Color.FromArgb(255, 0, 164, 164));

                    case MetroAccentColor.Lime:
                        return GetBrushFromColor(Color.FromArgb(255, 0, 193, 63));

                    case MetroAccentColor.MediumVioletRed:
                        return GetBrushFromColor(Color.FromArgb(255, 174, 17, 61));

                    case MetroAccentColor.Orange:
                        return GetBrushFromColor(Color.FromArgb(255, 255, 125, 35));

                    case MetroAccentColor.PaleVioletRed:
                        return GetBrushFromColor(Color.FromArgb(255, 193, 0, 79));

                    case MetroAccentColor.Pink:
                        return GetBrushFromColor(Color.FromArgb(255, 255, 118, 188));

                    case MetroAccentColor.Purple:
                        return GetBrushFromColor(Color.FromArgb(255, 170, 64, 255));

                    case MetroAccentColor.Red:
                        return GetBrushFromColor(Color.FromArgb(255, 255, 46, 18));

                    case MetroAccentColor.RoyalBlue:
                        return GetBrushFromColor(Color.FromArgb(255, 0, 106, 193));

                    case MetroAccentColor.Teal:
                        return GetBrushFromColor(Color.FromArgb(255, 0, 130, 135));

                    case MetroAccentColor.Turquoise:
                        return GetBrushFromColor(Color.FromArgb(255, 0, 216, 204));

                    case MetroAccentColor.YellowGreen:
                        return GetBrushFromColor(Color.FromArgb(255, 145, 209, 0));
                }

                return null;
            }

            /// <summary>
            /// The lookup and insert happen under one lock, so concurrent callers asking for one
            /// color get one instance.
            /// </summary>
            public static SolidColorBrush GetBrushFromColor(Color color)
            {
                lock (s_cache)
                {
                    SolidColorBrush brush;
                    if (!s_cache.TryGetValue(color, out brush))
                    {
                        brush = new SolidColorBrush(color);
                        // A frozen brush is read-only and usable from any thread, which a brush
                        // shared across themes needs.
                        brush.Freeze();
                        s_cache.Add(color, brush);
                    }
                    return brush;
                }
            }

            private static readonly Dictionary<Color, SolidColorBrush> s_cache = new Dictionary<Color, SolidColorBrush>();
        }

        /// <summary>
        /// Weak cache of built dictionaries. An entry lasts only while something, such as an
        /// owner's MergedDictionaries, still references the dictionary.
        /// </summary>
        private static class DependencyCache
        {
            public static bool TryGetStyle<T>(DependencyKey key, out T item)
                where T : class
            {
                lock (s_cache)
                {
                    WeakReference weakRef;
                    if (!s_cache.TryGetValue(key, out weakRef))
                    {
                        item = null;
                        return false;
                    }

                    // A collected target yields null; the stale entry is removed and the lookup
                    // reports a miss.
                    item = weakRef.Target as T;
                    if (!object.ReferenceEquals(item, null))
                        return true;

                    s_cache.Remove(key);
                }

                return false;
            }

            /// <summary>
            /// Returns the existing dictionary when a live one is already cached for the key; a
            /// dead entry is overwritten with item.
            /// </summary>
            public static T AddStyle<T>(DependencyKey key, T item)
                where T : class
            {
                lock (s_cache)
                {
                    WeakReference weakRef;
                    if (s_cache.TryGetValue(key, out weakRef))
                    {
                        var cached = weakRef.Target as T;
                        if (!object.ReferenceEquals(cached, null))
                            return cached;

                        s_cache[key] = new WeakReference(item);
                    }
                    else
                    {
                        s_cache.Add(key, new WeakReference(item));
                    }
                }

                return item;
            }

            private static readonly Dictionary<DependencyKey, WeakReference> s_cache = new Dictionary<DependencyKey, WeakReference>(4);
        }

        /// <summary>
        /// Identifies a built dictionary by the shared accent brush, the color mode and the
        /// dependency type.
        /// </summary>
        private struct DependencyKey
        {
            internal DependencyKey(Brush accentBrush, ColorMode colorMode, Type dependencyType)
            {
                this.AccentBrush = accentBrush;
                this.ColorMode = colorMode;
                this.DependencyType = dependencyType;
            }

            public readonly Brush AccentBrush;
            public readonly ColorMode ColorMode;
            public readonly Type DependencyType;

            /// <summary>
            /// Keys that differ only by type share a hash and are separated by Equals.
            /// </summary>
            public override int GetHashCode()
            {
                var brush = this.AccentBrush;
                if (brush != null)
                    return brush.GetHashCode();

                return this.ColorMode.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (!(obj is DependencyKey))
                    return false;

                var rhs = (DependencyKey)obj;
                // All three fields must match. Brushes compare with ==, which is why callers pass
                // the shared brush from AccentBrushes.
                return (rhs.AccentBrush == this.AccentBrush) && (rhs.ColorMode == this.ColorMode) && (rhs.DependencyType == this.DependencyType);
            }
        }
    }
}
