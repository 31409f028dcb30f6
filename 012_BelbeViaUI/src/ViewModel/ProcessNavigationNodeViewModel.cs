/*
 * Represents one process in the navigation tree and, when its content is initialized, builds a
 * fixed set of child grid nodes, each scoped to this process through IdFilter set to ID. The
 * constructor stores the identity values and builds DisplayName once. InitializeContent then
 * creates a report node that is kept in ReportViewModel rather than in Children, a Handles node
 * with eight filtered per-type children, a Memory Sections node with named and detailed children,
 * and Strings and Ports nodes. Every child gets this node's navigation context, except the
 * per-type handle nodes, which get a mapped handles context.
 */
using System;
using System.IO;

namespace BelbeVia.UI.ViewModel
{
    public class ProcessNavigationNodeViewModel : NavigationNodeViewModel
    {
        MRIReportNavigationNodeViewModel reportViewModel;
        long? id;
        long? pid;
        string name;
        long? score;

        /// <summary>
        /// Values are assigned through the properties, so each one raises change notifications.
        /// DisplayName is computed only here: with Name "alpha" and Pid 42 it becomes "alpha (42)",
        /// and with a null Pid it is just "alpha". Later changes to Name or Pid do not update it.
        /// </summary>
        public ProcessNavigationNodeViewModel(
            string name,
            long? id,
            long? pid,
            long? score,
            NavigationContext navContext,
            INavigationNodeViewModel parent,
            NavigationViewModel navmodel
            )
        {
            this.ID = id;
            this.Pid = pid;
            this.Name = name;
            this.Score = score;
            
            if (this.Pid.HasValue)
                this.DisplayName = String.Format("{0} ({1})", this.Name, this.Pid );
            else
                this.DisplayName = this.Name;
                
            this.NavigationContext = navContext;
            this.Parent = parent;
            this.NavigationModel = navmodel;
        }

        /// <summary>
        /// The Add calls in this method append children in the order Handles, Memory Sections,
        /// Strings, Ports.
        /// </summary>
        protected override void InitializeContent()
        {
            base.InitializeContent();
            // The report node gets this process's ID as its ProcessID. It is initialized with
            // InitializeNode(false) before being published through ReportViewModel, and it is
            // never added to Children.
            var rvm = new MRIReportNavigationNodeViewModel
            {
                DisplayName = "MRI Report",
                ProcessID = this.ID,
                Pid = this.Pid,
                Parent = this,
                NavigationModel  = this.NavigationModel
            };
            rvm.InitializeNode(false);
            this.ReportViewModel = rvm;

            // Maps the context for the per-type handle nodes: AllProcess becomes
            // AllProcessHandles, Default becomes DefaultHandles, and any other context passes
            // through unchanged.
            NavigationContext handleContext = this.NavigationContext;

            if (this.NavigationContext == NavigationContext.AllProcess)
                handleContext = NavigationContext.AllProcessHandles;
            else if ( this.NavigationContext == NavigationContext.Default )
                handleContext = NavigationContext.DefaultHandles;

            // The parent Handles node keeps this node's own context and has no HandleType filter,
            // unlike its eight children, which use handleContext.
            var handlesnode = new ProcessBoundGridNodeViewModel(VirtualizedGridViewModelType.Handles,
                 this.NavigationContext)
            {
                DisplayName = "Handles",
                Parent = this,
                NavigationModel = this.NavigationModel,
                IdFilter = this.ID
            };

            // Each typed child below differs only in DisplayName and in the HandleType value it
            // must equal. That string has to match the stored HandleType text exactly; for
            // example, "File" keeps only rows whose HandleType is File.
            var filehandles = new ProcessBoundGridNodeViewModel(VirtualizedGridViewModelType.Handles,
                handleContext )
            {
                DisplayName = "File Handles",
                Parent = this,
                NavigationModel = this.NavigationModel,
                IdFilter = this.ID,
                Filter = new FilterSpec() { FilterField = "HandleType", FilterOperator =FilterOperator.Equal,
                FilterValue = "File" }
            };

            var dirhandles = new ProcessBoundGridNodeViewModel(VirtualizedGridViewModelType.Handles, 
                handleContext )
            {
                DisplayName = "Directory Handles",
                Parent = this,
                NavigationModel = this.NavigationModel,
                IdFilter = this.ID,
                Filter = new FilterSpec() 
                { FilterField = "HandleType", FilterOperator =FilterOperator.Equal,
                FilterValue = "Directory" }
            };

            var proclhandles = new ProcessBoundGridNodeViewModel(VirtualizedGridViewModelType.Handles, handleContext)
            {
                DisplayName = "Process Handles",
                Parent = this,
                NavigationModel = this.NavigationModel,
                IdFilter = this.ID,
                Filter = new FilterSpec()
                {
                    FilterField = "HandleType",
                    FilterOperator = FilterOperator.Equal,
                    FilterValue = "Process"
                }
            };

            var regkeyhandles = new ProcessBoundGridNodeViewModel(VirtualizedGridViewModelType.Handles, handleContext)
            {
                DisplayName = "Registry Key Handles",
                Parent = this,
                NavigationModel = this.NavigationModel,
                IdFilter = this.ID,
                Filter = new FilterSpec()
                {
                    FilterField = "HandleType",
                    FilterOperator = FilterOperator.Equal,
                    FilterValue = "Key"
                }
            };

            var semhandles = new ProcessBoundGridNodeViewModel(VirtualizedGridViewModelType.Handles, handleContext)
            {
                DisplayName = "Semaphore Handles",
                Parent = this,
                NavigationModel = this.NavigationModel,
                IdFilter = this.ID,
                Filter = new FilterSpec()
                {
                    FilterField = "HandleType",
                    FilterOperator = FilterOperator.Equal,
                    FilterValue = "Semaphore"
                }
            };

            var mutanthandles = new ProcessBoundGridNodeViewModel(VirtualizedGridViewModelType.Handles, handleContext)
            {
                DisplayName = "Mutant Handles",
                Parent = this,
                NavigationModel = this.NavigationModel,
                IdFilter = this.ID,
                Filter = new FilterSpec()
                {
                    FilterField = "HandleType",
                    FilterOperator = FilterOperator.Equal,
                    FilterValue = "Mutant"
                }
            };

            var eventhandles = new ProcessBoundGridNodeViewModel(VirtualizedGridViewModelType.Handles, handleContext)
            {
                DisplayName = "Event Handles",
                Parent = this,
                NavigationModel = this.NavigationModel,
                IdFilter = this.ID,
                Filter = new FilterSpec()
                {
                    FilterField = "HandleType",
                    FilterOperator = FilterOperator.Equal,
                    FilterValue = "Event"
                }
            };

            var sechandles = new ProcessBoundGridNodeViewModel(VirtualizedGridViewModelType.Handles,
                handleContext)
            {
                DisplayName = "Section Handles",
                Parent = this,
                NavigationModel = this.NavigationModel,
                IdFilter = this.ID,
                Filter = new FilterSpec() { FilterField = "HandleType", FilterOperator =FilterOperator.Equal,
                FilterValue = "Section" }
            };

            // Appends the eight typed nodes in this order; all of them share this process's ID as
            // IdFilter.
            handlesnode.Children.Add(filehandles);
            handlesnode.Children.Add(dirhandles);
            handlesnode.Children.Add(proclhandles);
            handlesnode.Children.Add(regkeyhandles);
            handlesnode.Children.Add(semhandles);
            handlesnode.Children.Add(mutanthandles);
            handlesnode.Children.Add(eventhandles);
            handlesnode.Children.Add(sechandles);

            var memsectionsroot = new ProcessBoundGridNodeViewModel(VirtualizedGridViewModelType.MemorySections,
                this.NavigationContext)
            {
                DisplayName = "Memory Sections",
                Parent = this,
                NavigationModel = this.NavigationModel,
                IdFilter = this.ID
            };

            // Parent is memsectionsroot rather than this, matching the node this child is added to
            // below.
            var namedsections = new ProcessBoundGridNodeViewModel(VirtualizedGridViewModelType.MemorySections,
                this.NavigationContext)
            {
                DisplayName = "Named Memory Sections",
                Parent = memsectionsroot,
                NavigationModel = this.NavigationModel,
                IdFilter = this.ID
            };

            // Filters on the table-qualified column sections.Name using NotEqual with a NotNull
            // condition and no FilterValue, the same pattern the Strings node uses on
            // ProcStringsId.
            namedsections.Filter = new FilterSpec()
            {
                FilterField = "sections.Name",
                FilterOperator = FilterOperator.NotEqual,
                FilterCondition = FilterCondition.NotNull
            };

            // Built with the NamedMemorySection context; through its own selection handling, it
            // pushes the selected row's ID into its details view model.
            var detailedsections = new NamedSectionsNodeViewModel(NavigationContext.NamedMemorySection)
            {
                DisplayName = "Detailed Sections",
                IdFilter = this.ID,
                Parent = memsectionsroot,
                NavigationModel = this.NavigationModel
            };

            memsectionsroot.Children.Add(namedsections);
            memsectionsroot.Children.Add(detailedsections);

            // Handles and Memory Sections are appended before Strings and Ports, so they come
            // first among the children added here.
            this.Children.Add(handlesnode);
            this.Children.Add(memsectionsroot);
            
            var stringNode = new ProcessBoundGridNodeViewModel(VirtualizedGridViewModelType.ProcessStrings,
                this.NavigationContext)
            {
                DisplayName = "Strings",
                Parent = this,
                NavigationModel = this.NavigationModel,
                IdFilter = this.ID
            };
            stringNode.Filter = new FilterSpec() { FilterField = "ProcStringsId", FilterOperator = FilterOperator.NotEqual,
                FilterCondition = FilterCondition.NotNull };

            this.Children.Add(stringNode);
            
            // Ports is filtered only by the process ID.
            this.Children.Add(new ProcessBoundGridNodeViewModel(VirtualizedGridViewModelType.Ports,
                this.NavigationContext)
            {
                DisplayName = "Ports",
                Parent = this,
                NavigationModel = this.NavigationModel,
                IdFilter = this.ID
            });
        }

        #region Public Properties

        /// <summary>
        /// Each property below raises OnPropertyChanging and OnPropertyChanged only when the new
        /// value differs. For the nullable longs, null equals null and null never equals a number,
        /// so assigning the current value again raises nothing.
        /// </summary>
        public MRIReportNavigationNodeViewModel ReportViewModel
        {
            get { return reportViewModel; }
            set
            {
                if (value != reportViewModel)
                {
                    OnPropertyChanging("ReportViewModel");
                    reportViewModel = value;
                    OnPropertyChanged("ReportViewModel");
                }
            }
        }
        /// <summary>
        /// ID is copied into each child's IdFilter and into the report's ProcessID when
        /// InitializeContent runs. Since long? is a value type, changing ID afterwards does not
        /// reach those nodes.
        /// </summary>
        public long? ID
        {
            get { return id; }
            set
            {
                if (value != id)
                {
                    OnPropertyChanging("ID");
                    id = value;
                    OnPropertyChanged("ID");
                }
            }
        }
        /// <summary>
        /// Pid is used only in DisplayName and in the report node's Pid; it is kept apart from ID,
        /// which is what scopes the grids.
        /// </summary>
        public long? Pid
        {
            get { return pid; }
            set
            {
                if (value != pid)
                {
                    OnPropertyChanging("Pid");
                    pid = value;
                    OnPropertyChanged("Pid");
                }
            }
        }
        public string Name
        {
            get { return name; }
            set
            {
                if (value != name)
                {
                    OnPropertyChanging("Name");
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        /// <summary>
        /// Score is stored and published, but nothing in this class reads it.
        /// </summary>
        public long? Score
        {
            get { return score; }
            set
            {
                if (value != score)
                {
                    OnPropertyChanging("Score");
                    score = value;
                    OnPropertyChanged("Score");
                }
            }
        }
        #endregion
    }
}
