/*
 * A grid node for process sections that feeds the selected row's ID into a details view model,
 * which the constructor creates. When the base grid's selection changes, the override reads the
 * row's ID column and assigns it to SectionId, so the details view model follows the current
 * selection.
 */
using log4net;
using BelbeVia.Data;
using System;
using System.Reflection;

namespace BelbeVia.UI.ViewModel
{
    public class NamedSectionsNodeViewModel : ProcessBoundGridNodeViewModel
    {
        private static ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

        private NamedSectionDetailsViewModel namedSectionDetailsViewModel;

        public NamedSectionsNodeViewModel( AuditTypeContext context )
            : base( AuditType.ProcessSections, context )
        {
            NamedSectionDetailsViewModel = new NamedSectionDetailsViewModel();
        }

        public NamedSectionDetailsViewModel NamedSectionDetailsViewModel
        {
            get { return namedSectionDetailsViewModel; }
            set
            {
                if ( value != namedSectionDetailsViewModel )
                {
                    OnPropertyChanging( "NamedSectionDetailsViewModel" );
                    namedSectionDetailsViewModel = value;
                    OnPropertyChanged( "NamedSectionDetailsViewModel" );
                }
            }
        }

        protected override void OnSelectedItemChanged( object sender, EventArgs e )
        {
            if ( NamedSectionDetailsViewModel == null )
                return;

            var v = VirtualizedGridViewModel.SelectedItem as System.Data.DataRowView;
            if ( v == null )
                return;

            // The cast needs the ID column to hold a boxed long; a DBNull or int value throws
            // InvalidCastException.
            var id = (long)v[ "ID" ];

            NamedSectionDetailsViewModel.SectionId = id;

        }
    }
}
