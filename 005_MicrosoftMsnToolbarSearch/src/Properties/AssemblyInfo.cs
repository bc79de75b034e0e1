using System.Reflection;
using Microsoft.Msn.PlatformExtension;

// The component's entry point: the task host creates this class when it loads SearchTask.
[assembly: ComponentEntryPoint("Microsoft.Msn.Toolbar.Search.App")]
// The version the manifests name for this component (CM.xml and SM.xml, Version="1.0.0.0").
[assembly: AssemblyVersion("1.0.0.0")]
