using BelbeVia.UI.ViewModel;
using Xunit;

namespace Security.Tests.ViewModel
{
    /// <summary>
    /// Options dialog: the options load the saved configuration as the dialog opens, and OK saves
    /// a changed option so that the next opening shows it.
    /// </summary>
    [Collection("ApplicationManager")]
    public class OptionsTests
    {
        [Fact]
        public void OpenedOptions_ShowTheSavedConfiguration_AndOkSavesAChange()
        {
            // As OptionsDialog does on opening.
            var model = new RedlineConfigViewModel();
            model.RevertConfiguration();
            Assert.NotNull(model.Configuration);
            Assert.NotNull(model.WhitelistConfig);
            bool saved = model.FindUnmappedProcesses;

            try
            {
                model.FindUnmappedProcesses = !saved;
                model.SaveConfiguration();

                var reopened = new RedlineConfigViewModel();
                reopened.RevertConfiguration();
                Assert.Equal(!saved, reopened.FindUnmappedProcesses);
            }
            finally
            {
                model.FindUnmappedProcesses = saved;
                model.SaveConfiguration();
            }
        }

        [Fact]
        public void ChoosingAPage_HidesThePageShownBefore()
        {
            var model = new RedlineConfigViewModel();

            model.SetPage(OptionsPage.WhitelistPage);
            model.SetPage(OptionsPage.GeneralPage);
            Assert.False(model.ShowWhitelistPage);

            model.SetPage(OptionsPage.FileLocationsPage);
            Assert.False(model.ShowGeneralPage);
            Assert.True(model.ShowFileLocationsPage);
        }
    }
}
