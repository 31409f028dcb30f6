/*
 * Details model for rows that have no dedicated view; it sets AuditType to NoAuditView before the
 * base initialization runs.
 */
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
	public class UnknownAuditItemViewModel:AuditItemViewModelBase
	{
		#region Overrides of ViewModelBase

		protected override void InitializeViewModel()
		{
			this.AuditType = AuditType.NoAuditView;
			base.InitializeViewModel();
		}

		#endregion
	}
}
