using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

// Company and product name the installer's clean-up (002) looks for: %AppData%\Quarizo\Quarizo Redline and
// %LocalAppData%\Quarizo\Redline.exe_* (where the user settings live).
[assembly: AssemblyTitle("Redline")]
[assembly: AssemblyCompany("Quarizo")]
[assembly: AssemblyProduct("Quarizo Redline")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: ComVisible(false)]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
