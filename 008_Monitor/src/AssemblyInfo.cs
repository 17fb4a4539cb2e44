using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

#if (DEBUG)
[assembly: AssemblyTitle("Monitor DEBUG x86")]
[assembly: AssemblyDescription("PDF Server v10 Monitor DEBUG")]
[assembly: AssemblyConfiguration("DEBUG")]
#else
#if (DEBUG_x64)
[assembly: AssemblyTitle("Monitor DEBUG x64")]
[assembly: AssemblyDescription("PDF Server v10 Monitor DEBUG")]
[assembly: AssemblyConfiguration("DEBUG")]
#else
#if (RELEASE)
[assembly: AssemblyTitle("Monitor RELEASE x86")]
[assembly: AssemblyDescription("PDF Server v10 Monitor RELEASE")]
[assembly: AssemblyConfiguration("RELEASE")]
#else 
#if (RELEASE_x64)
#else
#error
#endif //(RELEASE_x64)
#endif //(RELEASE)
#endif
#endif //(DEBUG)
[assembly: AssemblyCompany("PelmeTec Inc.")]
[assembly: AssemblyProduct("Monitor.exe")]
[assembly: AssemblyCopyright("Copyright © PelmeTec Inc. 2016-2018.")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

[assembly: ThemeInfo(
    ResourceDictionaryLocation.None, 
    //where theme specific resource dictionaries are located
    //(used if a resource is not found in the page, 
    // or application resource dictionaries)
    ResourceDictionaryLocation.SourceAssembly
    //where the generic resource dictionary is located
    //(used if a resource is not found in the page, 
    // app, or any theme specific resource dictionaries)
)]

[assembly: AssemblyVersion("10.9.143.0")]
[assembly: AssemblyFileVersion("10.9.143.0")]
