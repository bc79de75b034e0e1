using System.Reflection;
using Microsoft.Msn.PlatformExtension;

// The component's entry point: the toolbar creates this class when it loads BlinkyApp.
[assembly: ComponentEntryPoint("Microsoft.Msn.Blinky.App")]
// The version the manifests name for this component (CM.xml and SM.xml, Version="1.0.0.0").
[assembly: AssemblyVersion("1.0.0.0")]
