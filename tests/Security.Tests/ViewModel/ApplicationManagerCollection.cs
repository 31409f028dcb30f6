using Xunit;

namespace Security.Tests.ViewModel
{
    /// <summary>
    /// The view model tests share the application's static ApplicationManager and save user settings
    /// (recent sessions); they run one at a time and not beside other collections.
    /// </summary>
    [CollectionDefinition("ApplicationManager", DisableParallelization = true)]
    public class ApplicationManagerCollection
    {
    }
}
