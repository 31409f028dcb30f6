using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    /// <summary>
    /// Registry of the audit type factories. Every concrete IAuditTypeFactory of this assembly is
    /// created once and registered under the AuditType it declares; grids, time wrinkles and
    /// column templates for an audit type are then made through its factory.
    /// </summary>
    public static class AuditTypeFactory
    {
        #region Private Static Data Members

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly object factoriesLock = new object();

        private static Dictionary<AuditType, IAuditTypeFactory> factories;

        #endregion

        #region Registration

        /// <summary>
        /// The registered factories by audit type; filled on first use.
        /// </summary>
        public static IDictionary<AuditType, IAuditTypeFactory> Factories
        {
            get
            {
                lock (factoriesLock)
                {
                    if (factories == null)
                    {
                        factories = new Dictionary<AuditType, IAuditTypeFactory>();
                        IEnumerable<Type> types = typeof(AuditTypeFactory).Assembly.GetTypes()
                            .Where(t => typeof(IAuditTypeFactory).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null);
                        foreach (Type type in types)
                        {
                            IAuditTypeFactory factory = (IAuditTypeFactory)Activator.CreateInstance(type);
                            Register(factories, factory);
                        }
                    }
                    return factories;
                }
            }
        }

        private static void Register(IDictionary<AuditType, IAuditTypeFactory> registered, IAuditTypeFactory factory)
        {
            if (factory == null)
            {
                return;
            }
            if (registered.ContainsKey(factory.AuditType))
            {
                log.DebugFormat("Factory {0} replaces {1} for {2}", factory.GetType().Name, registered[factory.AuditType].GetType().Name, factory.AuditType);
            }
            registered[factory.AuditType] = factory;
        }

        /// <summary>
        /// The factory registered for the audit type, or null when there is none.
        /// </summary>
        public static IAuditTypeFactory GetFactory(AuditType auditType)
        {
            IAuditTypeFactory factory;
            return Factories.TryGetValue(auditType, out factory) ? factory : null;
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Makes the grid view model of an audit type in a context: the factory's grid, tagged with
        /// the audit type and context it shows, its column profiles (the user's saved layout when
        /// there is one) and its details view model. Returns null for an audit type without a
        /// factory.
        /// </summary>
        public static IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditType auditType, AuditTypeContext auditContext)
        {
            IAuditTypeFactory factory = GetFactory(auditType);
            if (factory == null)
            {
                log.WarnFormat("No audit type factory registered for {0}", auditType);
                return null;
            }

            // A duplicates page (Merge) gets the base class's merge grid, whose ParentID is the item
            // (the factories' own grids ignore the context); it lists the item once for each item
            // that shares its summary hash.
            AuditTypeFactoryBase factoryBase = factory as AuditTypeFactoryBase;
            IVirtualizedGridViewModel model = auditContext == AuditTypeContext.Merge && factoryBase != null
                ? factoryBase.GetGenericMergeVirtualizedGridViewModel(auditType)
                : factory.GetVirtualizedGridViewModel(auditContext);
            if (model == null)
            {
                return null;
            }

            // A factory may build the grid of another audit type or context (merges); what it set
            // is kept.
            if (model.AuditType == default(AuditType))
            {
                model.AuditType = auditType;
            }
            if (model.Context == default(AuditTypeContext))
            {
                model.Context = auditContext;
            }

            if (model.ColumnProfiles == null)
            {
                IAuditTypeFactory profileFactory = GetFactory(model.AuditType) ?? factory;
                ColumnProfiles profiles = new ColumnProfilesManager().GetSavedColumnProfiles(model.AuditType, model.Context);
                if (profiles == null)
                {
                    profiles = profileFactory.GetColumnProfiles(model.Context);
                    InitializeColumnProfilesTemplates(profiles);
                }
                model.ColumnProfiles = profiles;
            }

            // A duplicates grid (Merge, ItemMerge) is shown inside a details page with its details
            // off, so it gets none of its own (they would ask for a duplicates grid again).
            if (model.DetailsViewModel == null && auditContext != AuditTypeContext.Merge && auditContext != AuditTypeContext.ItemMerge)
            {
                model.DetailsViewModel = factory.GetDetailsViewModel(auditContext);
                InitializeDetailsTemplates(model.DetailsViewModel, factory);
            }

            return model;
        }

        /// <summary>
        /// Makes the time wrinkle of one row of an audit type.
        /// </summary>
        public static TimeWrinkle GetTimeWrinkle(AuditType auditType, AuditTypeContext auditContext, long? id, bool showAll)
        {
            IAuditTypeFactory factory = GetFactory(auditType);
            if (factory == null)
            {
                return null;
            }
            return factory.GetTimeWrinkle(auditContext, id, showAll);
        }

        /// <summary>
        /// Gives each column profile the cell and title templates of its audit type's factory.
        /// </summary>
        public static void InitializeColumnProfilesTemplates(ColumnProfiles profiles)
        {
            if (profiles == null || profiles.Profiles == null)
            {
                return;
            }
            foreach (ColumnProfile profile in profiles.Profiles)
            {
                IAuditTypeFactory factory = GetFactory(profile.AuditType) ?? GetFactory(profiles.AuditType);
                if (factory == null)
                {
                    continue;
                }
                profile.CellTemplate = factory.GetColumnCellTemplate(profile);
                profile.TitleTemplate = factory.GetColumnTitleTemplate(profile);
            }
        }

        /// <summary>
        /// Gives a details view model and each of its pages the details template of its audit type's
        /// factory (the details views show an item through its DetailsTemplate).
        /// </summary>
        public static void InitializeDetailsTemplates(IAuditItemViewModel details, IAuditTypeFactory factory)
        {
            if (details == null)
            {
                return;
            }
            details.DetailsTemplate = factory.GetDetailsTemplate(details);
            AuditItemViewModelBase paged = details as AuditItemViewModelBase;
            if (paged != null && paged.Pages != null)
            {
                foreach (IAuditItemViewModel page in paged.Pages.Where(p => p != details))
                {
                    page.DetailsTemplate = (GetFactory(page.AuditType) ?? factory).GetDetailsTemplate(page);
                }
            }
        }

        #endregion
    }
}
