using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("ElleRia")]
[assembly: AssemblyDescription("Shared utilities, command-line framework and controls")]
[assembly: AssemblyProduct("Security")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
