using System;
using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyCulture("")]
[assembly: ComVisible(false)]
[assembly: Guid("a4d40442-8c2f-4b1c-bfcd-05eef9c1ed29")]
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
