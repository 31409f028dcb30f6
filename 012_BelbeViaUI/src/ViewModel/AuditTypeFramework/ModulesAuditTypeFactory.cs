/*
 * Configures the Modules audit type. It sets the audit type, the master table and the XAML
 * dictionary holding its templates, and defines the grid columns with their display profiles. It
 * builds a cached virtualized grid view model that uses the base class's generic base and page
 * queries. That grid gets a context command which queues a file acquisition named by the selected
 * row's ModuleName value.
 */
using System;
using System.Collections.Generic;
using BelbeVia.Core;
using BelbeVia.Data;
using BelbeVia.UI.Commands;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    /// <summary>
    /// Factory class that provides data information regarding the module
    /// Audit Type
    /// </summary>
    public class ModulesAuditTypeFactory : AuditTypeFactoryBase
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ModulesAuditTypeFactory()
            : base()
        {
            AuditType = AuditType.Modules;
            MasterTableName = "Modules";

            DictionaryLocation = @"/BelbeVia.UI;component/AuditTypeFramework/ModuleAuditTypeTemplates.xaml";
        }

        #endregion

        #region Column profiles

        /// <summary>
        /// Gets the column profile for this audit type
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            ColumnProfiles safeList = new ColumnProfiles(AuditType, auditContext);

            // Path, size and the three hex address fields each get a profile for their value kind;
            // only ModuleName uses the plain ColumnProfile.
            safeList.AddColumn(new TagColumnProfile("Tag"));
            safeList.AddColumn(new FilePathColumnProfile("ModulePath", "Full Path"));
            safeList.AddColumn(new ColumnProfile("ModuleName", "Name"));
            safeList.AddColumn(new ByteSizeColumnProfile("ModuleSize", "Size"));
            safeList.AddColumn(new HexColumnProfile("ModuleInit", "Module Init"));
            safeList.AddColumn(new HexColumnProfile("ModuleBase", "Module Base"));
            safeList.AddColumn(new HexColumnProfile("ModuleAddress", "Address"));

            return safeList;
        }

        #endregion

        #region Additional details view models

        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            // Delegates to the base overload with true; this type adds no extra detail view
            // models.
            List<IAuditItemViewModel> viewModels =
            GetAdditionalDetailsViewModels(auditContext, true);

            return viewModels;
        }

        #endregion

        #region Grid

        /// <summary>
        /// Returns a virtualized grid view model
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            CachedVirtualizedGridViewModel viewModel = new CachedVirtualizedGridViewModel();

            // In the Constituents context the ID filter and constituent filtering are switched
            // off. Every other context keeps the grid's default filters.
            if (auditContext == AuditTypeContext.Constituents)
            {
                viewModel.IDFilterEnabled = false;
                viewModel.ConstituentsFiltered = false;
            }

            viewModel.BaseQuery = GetGenericBaseQuery();
            viewModel.PageQuery = GetGenericPageQuery();
            // The command takes the selected row's ModuleName field and labels it "Driver" when
            // queueing a File acquisition.
            viewModel.ContextCommands.Add(new QueueAcquireSelectedItemUserViewModelCommand(viewModel)
            {
                Field = "ModuleName",
				FieldName = "Driver",
                AcquisitionType = AcquisitionType.File });
            // The tooltip shown while scrolling binds to the row's ModuleName by indexer path.
            viewModel.ScrollToolTipBindingPath = "[ModuleName]";

            return viewModel;
        }

        #endregion
    }
}
