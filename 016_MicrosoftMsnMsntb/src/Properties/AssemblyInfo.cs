using System.Reflection;
using Microsoft.Msn.PlatformExtension;

// The component's entry point: the toolbar creates this class when it loads ObsidianApp.
[assembly: ComponentEntryPoint("Microsoft.Msn.Msntb.App")]
[assembly: AssemblyVersion("1.0.0.0")]
