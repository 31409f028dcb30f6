using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Quarizo.IocTool")]
[assembly: AssemblyDescription("Command-line IOC toolset: check, checkformat, convertioc14, fixindicators, upload, sign, merge-terms")]
[assembly: AssemblyProduct("Security")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
