/*
 * Hosts a virtualized grid as a details page and scopes it to the selected row. Whenever RowID or
 * GridViewModel changes, the item's Hash and RowID are copied into the grid as filters on the Hash
 * and ParentID columns. SectionFoundInAuditItemViewModel replaces the RowID step: it looks up the
 * section's name and filters the grid by that name instead.
 */
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
	public class VirtualizedGridAuditItemViewModel:AuditItemViewModelBase
	{
		#region ctor

		public VirtualizedGridAuditItemViewModel()
		{
			AlwaysVisible = true;
		}

		#endregion

		#region Properties

		private IVirtualizedGridViewModel gridViewModel;
		public IVirtualizedGridViewModel GridViewModel
		{
			get { return gridViewModel; }
			set
			{
				if (value != gridViewModel)
				{
					OnPropertyChanging("GridViewModel");
					gridViewModel = value;
					OnPropertyChanged("GridViewModel");
					OnGridViewModelChanged();
				}
			}
		}

		#endregion

		#region Event Handlers

		protected virtual void OnGridViewModelChanged()
		{
			// Pushes the current values into a newly assigned grid, so a grid set after RowID
			// still receives both filters.
			PassHash();
			PassRowID();
		}

		protected override void OnRowIDChanged()
		{
			PassHash();
			PassRowID();
		}

		protected virtual void PassHash()
		{
			if (GridViewModel == null)
				return;

			GridViewModel.HashFilter = this.Hash;
			GridViewModel.HashFilterField = "Hash";
		}

		protected virtual void PassRowID()
		{
			if (GridViewModel == null)
				return;

			GridViewModel.IdFilter = this.RowID;
			// The factories' base queries alias the owning row's ID as ParentID, and that is the
			// column this filter matches.
			GridViewModel.IdFilterField = "ParentID";

		}
		#endregion
	}

	public class SectionFoundInAuditItemViewModel:VirtualizedGridAuditItemViewModel
	{
		#region Properties

			private string sectionName;
			public string SectionName
			{
				get { return sectionName; }
				set
				{
					// A null value passes even when sectionName is already null, so a lookup that
					// finds no name still raises the change and rebuilds the filter.
					if(value != sectionName || value == null)
					{
						OnPropertyChanging("SectionName");
						sectionName = value;
						OnPropertyChanged("SectionName");
					}
				}
			}

		#endregion

		#region Event handlers

				protected virtual void OnSectionNameChanged()
				{
					if (GridViewModel == null)
						return;

					// Both sides are lowercased, so the match ignores case. For example, a
					// SectionName of ".Text" becomes the filter value ".text" and matches a stored
					// ".TEXT".
					GridViewModel.SecondaryFilter = new SimpleFilterSpec()
					                                	{
					                                		FilterField = "LOWER(SectionName)",
					                                		FilterOperator = FilterOperator.Equal,
					                                		FilterValue = SectionName != null ? SectionName.ToLower() : null
					                                	};
				}

				/// <summary>
				/// SectionFoundIn is a one-to-many relationship, so the grid is not filtered by the
				/// row's ID: the selected section's name is read by its ID and filters the grid.
				/// </summary>
				protected override void PassRowID()
				{
					if (GridViewModel != null && Manager != null && Manager.Database != null)
					{
						// The result of ExecuteScalar is cast with as string, so a missing row or
						// a non-string value becomes null. Assigning SectionName then reaches
						// OnSectionNameChanged through OnPropertyChanged.
						SectionName = Manager.Database.ExecuteScalar("SELECT SectionName FROM ProcessSections WHERE ID = @RowID;", new QueryParameter("@RowID", RowID)) as string;
					}
				}

		#endregion

		#region Overrides of VirtualizedGridAuditItemViewModel

		protected override void OnPropertyChanged(string property)
		{
			switch (property)
			{
				case "SectionName":
					OnSectionNameChanged();
					break;
			}
			base.OnPropertyChanged(property);
		}

		#endregion
	}
}
