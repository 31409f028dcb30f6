using BelbeVia.Data;
using Xunit;

namespace Security.Tests.BelbeVia
{
    /// <summary>Collector scripts: the preconfigured kinds, merging, and validation of filters.</summary>
    [Collection("BelbeVia user data")]
    public class ScriptTests
    {
        [Fact]
        public void PreconfiguredScripts_MergeAndValidate()
        {
            AuditScript standard = (AuditScript)AuditScript.GetPreconfiguredScriptByType(AuditScriptType.StandardScript, false);
            Assert.True(standard.ProcessParameters.Enabled);
            // The standard script starts with processes on and files off, so the merge below is
            // what turns files on.
            Assert.False(standard.FileParameters.Enabled);
            AuditScript blank = (AuditScript)AuditScript.GetPreconfiguredScriptByType(AuditScriptType.EmptyScript, false);
            Assert.False(blank.ProcessParameters.Enabled);

            AuditScript ioc = new AuditScript(false);
            ioc.FileParameters.Enabled = true;
            ioc.FileParameters.SHA256 = true;
            ioc.FileApiXpathFilter = "//FileItem[Md5sum='d41d8cd98f00b204e9800998ecf8427e']";
            ioc.UseFileApiXpathFilter = true;
            // Merging takes the file settings and the XPath filter that ioc enables.
            standard.MergeScripts(ioc);
            Assert.True(standard.FileParameters.Enabled);
            Assert.True(standard.FileParameters.SHA256);
            Assert.True(standard.UseFileApiXpathFilter);
            Assert.Equal(ioc.FileApiXpathFilter, standard.FileApiXpathFilter);

            standard.ValidateScript();
            Assert.True(standard.IsValid);
            // Null means the expression is valid; anything else means it is not.
            Assert.Null(AuditScript.ValidateXpathExpression(ioc.FileApiXpathFilter));
            Assert.NotNull(AuditScript.ValidateXpathExpression("//FileItem["));
            // One bad expression in an enabled filter makes the whole script invalid.
            standard.ProcessApiXpathFilter = "//ProcessItem[";
            standard.UseProcessApiXpathFilter = true;
            standard.ValidateScript();
            Assert.False(standard.IsValid);
        }

        /// <summary>The user's script options start as a copy of the shipped default configuration.</summary>
        [Fact]
        public void ScriptOptions_OpenFromShippedDefaults()
        {
            // This writes the user's copy of the options, which is why the class sits in the
            // shared user-data collection; xUnit runs the tests of one collection one at a time.
            ScriptOptionsConfiguration options = ScriptOptionsConfiguration.OpenScriptOptionsConfiguration();
            Assert.True(System.IO.File.Exists(options.Path));
            Assert.Equal("API", options.GetRegistryMode());
            Assert.Equal("Memory", options.GetProcessMode());
            Assert.NotNull(options.AuditConfigurations["FormHistoryItem"].Modules["formhistory"]);
        }
    }
}
