/*
 * Holds the tabbed pages of a details pane and keeps them in step with the selected row. Changes
 * raised through OnPropertyChanged are routed here. A RowID or Pages change pushes Hash and RowID
 * to each page and reselects a page. A SelectedPage change records the chosen index per AuditType
 * in a static dictionary shared by all instances, so the same tab is restored for the next row of
 * that type.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
	public class PagedAuditItemViewModel:AuditItemViewModelBase
	{
		#region Variables

			/// <summary>
			/// Static, so the remembered index outlives each details model and is shared by all
			/// models with the same AuditType.
			/// </summary>
			private static Dictionary<AuditType, int> SavedPageSelections = new Dictionary<AuditType, int>();

		#endregion

		#region Overrides of ViewModelBase

		protected override void InitializeViewModel()
		{
			this.Pages = new ObservableCollection<IAuditItemViewModel>();
		}

		protected override void OnRowIDChanged()
		{
			SetRowIdOnChildren();
			base.OnRowIDChanged();
		}

		protected virtual void OnPagesChanged()
		{
			SetRowIdOnChildren();
		}

		protected virtual void SetRowIdOnChildren()
		{
			if (Pages == null)
				return;

			foreach (var page in Pages)
			{
				page.Hash = this.Hash;
				page.RowID = this.RowID;
			}

			if(Pages != null && Pages.Count > 0)
			{
				// A saved index beyond the current page count makes GetPageFromIndex return null,
				// which becomes SelectedPage. For example, a saved index of 3 with only two pages
				// gives a null SelectedPage.
				if(SavedPageSelections.ContainsKey(this.AuditType))
				{
					this.SelectedPage = GetPageFromIndex(SavedPageSelections[this.AuditType]);
					return;
				}
				this.SelectedPage = Pages[0];
			}
		}

		protected virtual int GetIndexFromPage(IAuditItemViewModel page)
		{
			if(Pages != null && Pages.Contains(page))
			{
				return Pages.IndexOf(page);
			}

			// A page that is not in the list, including a null SelectedPage, is saved as index 0,
			// so saved indexes are never negative.
			return 0;
		}

		protected virtual IAuditItemViewModel GetPageFromIndex(int index)
		{
			if (Pages != null && Pages.Count > index)
			{
				return Pages[index];
			}

			return null;
		}

		protected virtual void OnSelectedPageChanged()
		{
			if (SavedPageSelections.ContainsKey(this.AuditType))
			{
				SavedPageSelections[this.AuditType] = GetIndexFromPage(this.SelectedPage);
				return;
			}

			SavedPageSelections.Add(this.AuditType, GetIndexFromPage(this.SelectedPage));
		}

		protected override void OnPropertyChanged(string property)
		{
			switch (property)
			{
				case "RowID":
					OnRowIDChanged();
					break;

				case "Pages":
					OnPagesChanged();
					break;

				case "SelectedPage":
					OnSelectedPageChanged();
					break;

				default:
					break;
			}
			base.OnPropertyChanged(property);
		}

		#endregion

	}
}
