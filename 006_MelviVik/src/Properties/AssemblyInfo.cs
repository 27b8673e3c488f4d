using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("MelviVik")]
[assembly: AssemblyDescription("Updates GARRALIA devices")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("GARRALIA")]
[assembly: AssemblyProduct("GARRALIADynamicUpdate")]
[assembly: AssemblyCopyright("Copyright © GARRALIA")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MelviVik.Tests")]
