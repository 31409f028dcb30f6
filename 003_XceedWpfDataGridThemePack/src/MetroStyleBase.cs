/*
 * Base for dictionaries in a prepared tree. Each one lists the types it depends on, can load
 * content in Initialize, and receives the accent brush through EnsureResource.
 */
using System;
using System.Windows;

namespace Xceed.Wpf.DataGrid.ThemePack
{
    internal abstract class MetroStyleBase : ResourceDictionary
    {
        readonly Type[] m_dependencies;

        protected MetroStyleBase( Type[] dependencies )
        {
            // Null becomes an empty array, so Dependencies can be enumerated without a null check.
            m_dependencies = dependencies ?? new Type[0];
        }

        internal Type[] Dependencies
        {
            get
            {
                return m_dependencies;
            }
        }

        internal virtual void Initialize()
        {
        }

        internal void EnsureResource( object key, object value )
        {
            // Removing first turns Add into a replace, because ResourceDictionary.Add throws for a
            // key already present.
            if( this.Contains( key ) )
                this.Remove( key );

            this.Add( key, value );
        }
    }
}
