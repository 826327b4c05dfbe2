using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("AirExplorer")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("AirExplorer")]
[assembly: AssemblyCopyright("Copyright ©  2010")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("BCB6EDAA-1696-4801-80A1-67E0A04A69C5")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("5.4.3.0")]
[assembly: AssemblyFileVersion("5.4.3.0")]

// The tests call the program's own classes (the plug-in loader, the account store) as the program does.
[assembly: InternalsVisibleTo("Model.Tests")]
[assembly: InternalsVisibleTo("FtpSftp.Tests")]
[assembly: InternalsVisibleTo("Sync.Tests")]
[assembly: InternalsVisibleTo("Explorer.Tests")]
[assembly: InternalsVisibleTo("Accounts.Tests")]
[assembly: InternalsVisibleTo("Licence.Tests")]
[assembly: InternalsVisibleTo("Options.Tests")]
[assembly: InternalsVisibleTo("AirExplorerCmd")]
[assembly: InternalsVisibleTo("Cli.Tests")]
[assembly: InternalsVisibleTo("Search.Tests")]
[assembly: InternalsVisibleTo("Scheduler.Tests")]
