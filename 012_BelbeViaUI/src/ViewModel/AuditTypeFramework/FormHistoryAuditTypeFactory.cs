using System.Collections.Generic;
using BelbeVia.Data;
using System.Data;
using System;


namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
	/// <summary>
	/// Audit type factory for browser form history.
	/// </summary>
	public class FormHistoryAuditTypeFactory : AuditTypeFactoryBase
	{
		
		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public FormHistoryAuditTypeFactory()
		{
			// The master table name and the resource dictionary path must match the data store and
			// the XAML templates; this factory reuses the browser history template dictionary.
			this.AuditType = AuditType.BrowserForm;
			this.MasterTableName = "FormHistory";
			this.DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/BrowserHistoryAuditTypeTemplates.xaml";
			
		}

		#endregion

		#region AuditTypeFactoryBase implementation

		/// <summary>
		/// Gets column profiles.
		/// </summary>
		/// <param name="auditContext">Audit type context to refine column profiles with.</param>
		/// <returns>Returns related column profiles.</returns>
		public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
		{
			// Columns appear in the grid in the order they are added here.
			ColumnProfiles profiles = new ColumnProfiles(this.AuditType, auditContext);

			profiles.AddColumn(new TagColumnProfile("Tag"));
			profiles.AddColumn(new ColumnProfile("FormType", "Form Type") { Width = 110.0 });
			profiles.AddColumn(new ColumnProfile("FormFieldName", "Form Field Name"));
			profiles.AddColumn(new ColumnProfile("FormFieldValue", "Form Field Value"));
			profiles.AddColumn(new ColumnProfile("UsernameFieldName", "Username Field Name"));
			profiles.AddColumn(new ColumnProfile("UsernameFieldValue", "Username Field Value"));
			profiles.AddColumn(new ColumnProfile("PasswordFieldName", "Password Field Name"));
			profiles.AddColumn(new ColumnProfile("EncryptedPassword", "Password Value (Encrypted)"));
			profiles.AddColumn(new ColumnProfile("EncryptionType", "Encryption Type"));
			profiles.AddColumn(new ColumnProfile("EncryptionGUID", "Encryption Application GUID"));
			profiles.AddColumn(new URLColumnProfile("FormSubmitURL", "Form Submission URL"));
			// The third argument is the path used to look up the date value under the FormHistory
			// record.
			profiles.AddColumn(new DateTimeColumnProfile("CreationDate", "Creation Date", @"FormHistory/CreationDate"));
			profiles.AddColumn(new DateTimeColumnProfile("FirstUsedDate", "First Used Date", @"FormHistory/FirstUsedDate"));
			profiles.AddColumn(new DateTimeColumnProfile("LastUsedDate", "Last Used Date", @"FormHistory/LastUsedDate"));
			profiles.AddColumn(new URLColumnProfile("Hostname"));
			profiles.AddColumn(new ColumnProfile("HTTPRealm", "HTTP Realm"));
			profiles.AddColumn(new NumericColumnProfile("TimesUsed", "Times Used"));
			profiles.AddColumn(new ColumnProfile("BrowserName", "Browser Name") { Width = 120.0 });
			profiles.AddColumn(new ColumnProfile("BrowserVersion", "Browser Version") { Width = 100.0 });
			profiles.AddColumn(new ColumnProfile("Profile", "Profile") { Width = 100.0 });
			profiles.AddColumn(new UsernameColumnProfile("Username", "Username"));
			
			return profiles;
		}

		/// <summary>
		/// Gets time wrinkle description for the passed in row.
		/// </summary>
		/// <param name="row">Data row to use when extracting information.</param>
		/// <returns>The time wrinkle description or null if not available</returns>
		public override string GetTimeWrinkleDescription(DataRow row)
		{
			if (row == null)
			{
				return null;
			}

			// The "as string" cast turns DBNull or a non-string value into null, so empty and
			// missing columns both fall through to the field name.
			string submitURL = row["FormSubmitURL"] as string;

			// A row with no submission URL is described by its form field name instead; if both
			// are empty the result is null or empty.
			if (string.IsNullOrEmpty(submitURL))
			{
				submitURL = row["FormFieldName"] as string;
			}

			return submitURL;
		}

		/// <summary>
		/// Gets additional detail view models as supported by this audit type factory.
		/// </summary>
		/// <param name="auditContext">Audit type context for the artifact row viewer.</param>
		/// <returns>Returns a list of additional detail view models supported by this audit type.</returns>
		public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
		{
			// Passes true to the base overload; this override adds nothing of its own.
			List<IAuditItemViewModel> view = base.GetAdditionalDetailsViewModels(auditContext, true);
			return view;
		}

		/// <summary>
		/// Gets virtualized grid view model as supported by this audit type factory.
		/// </summary>
		/// <param name="auditContext">Current context of the artifact explorer.</param>
		/// <returns>Returns virtualized grid view model related to this audit type.</returns>
		public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
		{
			CachedVirtualizedGridViewModel viewModel = new CachedVirtualizedGridViewModel();
			
			// When the grid is driven by a query, ID filtering and constituent filtering are
			// turned off so the query decides which rows are shown.
			if (auditContext == AuditTypeContext.WithQuery)
			{
				viewModel.IDFilterEnabled = false;
				viewModel.ConstituentsFiltered = false;
			}
			
			viewModel.BaseQuery = GetGenericBaseQuery();
			viewModel.PageQuery = GetGenericPageQuery();
			// The scroll tooltip shows the submission URL of the row under the scroll thumb.
			viewModel.ScrollToolTipBindingPath = @"[FormSubmitURL]";

			return viewModel;
		}

		#endregion
	}
}
