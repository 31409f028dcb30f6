using BelbeVia.Data.AuditData;
using BelbeVia.Data.SQLite;
using BelbeVia.UI.ViewModel;
using Xunit;

namespace Security.Tests.ViewModel
{
    /// <summary>
    /// The view model tests share the application's static ApplicationManager and save user settings
    /// (recent sessions); they run one at a time and not beside other collections.
    /// </summary>
    [CollectionDefinition("ApplicationManager", DisableParallelization = true)]
    public class ApplicationManagerCollection : ICollectionFixture<ApplicationManagerCollection.Started>
    {
        /// <summary>
        /// The ApplicationManager as the desktop program starts it, with the SQLite and audit data factories.
        /// </summary>
        public sealed class Started
        {
            public Started()
            {
                if (UserViewModel.ApplicationManager == null)
                {
                    UserViewModel.InitializeApplicationManager(new SQLiteFactory(), new AuditDataFactory());
                }
            }
        }
    }
}
