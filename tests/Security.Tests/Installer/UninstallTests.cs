using System.Configuration.Install;
using System.IO;
using Installer;
using Xunit;

namespace Security.Tests.Installer
{
    public class UninstallTests
    {
        /// <summary>The uninstall clean-up deletes the agent folder under INSTALL_DIR.</summary>
        [Fact]
        public void Uninstall_DeletesAgentFolderOfInstallDir()
        {
            // A random folder stands in as INSTALL_DIR, so no real installation is touched.
            string installDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string agent = Path.Combine(installDir, "Agent", "x64");
            Directory.CreateDirectory(agent);
            File.WriteAllText(Path.Combine(agent, "mAgent.exe"), "x");

            using (var installer = new RedlineInstaller())
            {
                installer.Context = new InstallContext(null, new[] { "/INSTALL_DIR=" + installDir });
                if (string.IsNullOrEmpty(installer.Context.Parameters["INSTALL_DIR"]))
                {
                    // Mono's InstallContext keeps the leading '/' in the key; Windows strips it.
                    installer.Context = new InstallContext(null, new[] { "INSTALL_DIR=" + installDir });
                }
                // A null saved state is accepted here.
                installer.Uninstall(null);
            }

            Assert.False(Directory.Exists(Path.Combine(installDir, "Agent")));
            // Only the Agent folder is removed; the install folder itself stays.
            Assert.True(Directory.Exists(installDir));
        }
    }
}
