using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Browser;
using System.Xml.Linq;

namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// Abstract base for a plug-in component; it is itself a Silverlight Application, so each
    /// component carries its own Resources that are merged into the shared store when it is
    /// created.
    /// </summary>
    public abstract class PlatformComponentBase : Application, IPlatformTaskComponent, IPlatformUIComponent
    {

        private const string AppManifest = "AppManifest.xaml";
        private static readonly XNamespace DefaultNamespace = "http://schemas.microsoft.com/client/2007/deployment";
        private static readonly XNamespace XNameNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private List<CustomDll> customDllList;

        /// <summary>
        /// Method to return all the ResourceKeys (Data Templates, Styles etc, basically any element that requires a key, other in a resource node
        /// </summary>
        /// <returns>Returns a list of ResourceKey</returns>
        public abstract List<string> ResourceKeyList { get; }

        #region Public Abstract

        /// <summary>
        /// Abstract method used to create the task
        /// </summary>
        /// <param name="componentId"></param>
        public abstract void CreateTask(Guid componentId);

        /// <summary>
        /// Abstract method used to destroy the task
        /// </summary>
        public abstract void DestroyTask();

        /// <summary>
        /// Abstract method used to create the platform controls
        /// </summary>
        /// <param name="type">Control Type</param>
        /// <param name="data">Data stored in a dictionary</param>
        /// <param name="componentId">Application Guid</param>
        /// <param name="id">Control Guid</param>
        public abstract FrameworkElement CreateControl(ControlType type, Dictionary<string, string> data, Guid componentId, int id);

        /// <summary>
        /// Abstract method used to tell the client to destroy the control
        /// </summary>
        public abstract void DestroyControls();

        #endregion

        /// <summary>
        /// PlatformComponentBase Default Constructor
        /// </summary>
        protected PlatformComponentBase()
        {
            // Startup and Exit are wired to empty handlers; only the unhandled-exception handler
            // does any work.
            Startup += new StartupEventHandler(Application_Startup);
            Exit += Application_Exit;
            UnhandledException += Application_UnhandledException;
        }

        /// <summary>
        /// Needed to override current for this class
        /// </summary>
        public static new Application Current
        {
            get
            {
                // Hidden with new so that a component cannot reach the host Application through
                // this type; any access throws instead of returning an object.
                throw new NotSupportedException("Application.Current does not return a reference to your Application object");
            }
        }

        /// <summary>
        /// CustomDLL list accessor
        /// </summary>
        public List<CustomDll> CustomDllList
        {
            get { return customDllList; }
            set { customDllList = value; }
        }

        #region Public Methods

        /// <summary>
        /// Load Platform ComponentBase
        /// </summary>
        /// <param name="componentId">ComponentId</param>
        /// <param name="callback">Callback delegate</param>
        public virtual void Configure(Guid componentId, ConfigureCompleteDelegate callback)
        {
            // Default configuration has nothing to wait for, so the callback runs synchronously on
            // the calling thread before Configure returns.
            callback(componentId);
        }

        /// <summary>
        /// Initialize UI Component
        /// </summary>
        /// <param name="componentId">ComponentId</param>
        public virtual void InitializeUIComponent(Guid componentId)
        {
            // This method is intentionally left blank
            // To be overridden by the secondary module
        }

        /// <summary>
        /// Dispose Resources
        /// </summary>
        public virtual void DisposeUIComponent()
        {
            // This method is intentionally left blank
            // To be overridden by the secondary module
        }

        /// <summary>
        /// Create a Platform Component
        /// </summary>
        /// <param name="clientData">ClientData</param>
        /// <returns>PlatformComponentBase object</returns>
        public static PlatformComponentBase CreatePlatformComponent(ClientData clientData)
        {
            PlatformComponentBase component = null;
            // The assembly is loaded by name and version from the manifest entry, so a component
            // whose version differs from ClientData.Version will not resolve here.
            AssemblyName an = new AssemblyName();
            an.Name = clientData.Assembly;
            an.Version = clientData.Version;

            Assembly assembly = Assembly.Load(an.ToString());
            object[] attr = assembly.GetCustomAttributes(typeof(ComponentEntryPointAttribute), false);
            // Exactly one ComponentEntryPointAttribute is required; with none or several, no
            // component is created and null is returned.
            if (attr.Length == 1)
            {
                ComponentEntryPointAttribute entryPointAttribute = attr[0] as ComponentEntryPointAttribute;
                // The as cast yields null if the entry type does not derive from
                // PlatformComponentBase, and MergeResources would then fail on the null component.
                component = assembly.CreateInstance(entryPointAttribute.EntryType) as PlatformComponentBase;
                MergeResources(component);
            }

            return component;
        }

        /// <summary>
        /// Method to return all the ResourceKeys (Data Templates, Styles etc, basically any element that requires a key, other in a resource node
        /// </summary>
        /// <param name="xamlFile"></param>
        /// <returns>Returns a list of ResourceKeys</returns>
        public static List<string> AppResourceKeys(string xamlFile)
        {
            List<string> resourceKeyList = new List<string>();
            // xamlFile names a resource of a loaded assembly, e.g. "/BlinkyTask;component/App.xaml".
            XElement root = XElement.Load(Application.GetResourceStream(new Uri(xamlFile, UriKind.Relative)).Stream);
            if (root != null)
            {
                string key;
                XNamespace Namespace = "clr-namespace:Microsoft.Msn.PlatformExtension;assembly=PlatformExtension";
                XNamespace NameNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
                // Resources may sit under either base class name; PlatformComponentBase.Resources
                // is checked first and the other is used only when it is absent.
                XElement ResourcesElement = root.Element(Namespace + "PlatformComponentBase.Resources");
                if (ResourcesElement == null)
                {
                    ResourcesElement = root.Element(Namespace + "PlatformApplicationBase.Resources");
                }
                if (ResourcesElement != null)
                {
                    foreach (var element in ResourcesElement.Elements())
                    {
                        // Only direct children with an x:Key are collected; keyless resources and
                        // nested elements are skipped.
                        key = (string)element.Attribute(NameNamespace + "Key");

                        if (key != null)
                        {
                            resourceKeyList.Add(key);
                        }
                    }
                }
            }
            return resourceKeyList;
        }

        #endregion

        #region Helper

        /// <summary>
        /// This method does the parsing of the .xap file to load assembly
        /// </summary>
        /// <param name="deploymentNode">XElement containing deployment node</param>
        /// <param name="xapSri">StreamResourceInfo</param>
        /// <param name="clientData">ClientData object</param>
        /// <returns>Assembly</returns>
        private static Assembly LoadAssemblies(XElement deploymentNode, StreamResourceInfo xapSri, ClientData clientData)
        {
            Assembly mainAssembly = null;

            XAttribute entryPointAssemblyAttr = deploymentNode.Attribute("EntryPointAssembly");
            XAttribute entryPointTypeAttr = deploymentNode.Attribute("EntryPointType");

            XElement partsnode = deploymentNode.Element(DefaultNamespace + "Deployment.Parts");

            // All three manifest entries are required; if any is missing the whole load fails
            // rather than guessing an entry point.
            if (partsnode == null || entryPointAssemblyAttr == null || entryPointTypeAttr == null)
            {
                throw new PlatformComponentLoadException("Failed to load component, AppManifest.xaml missing information");
            }

            IEnumerable<XElement> partNodes = partsnode.Elements(DefaultNamespace + "AssemblyPart");
            foreach (var partAttr in partNodes)
            {
                XAttribute name = partAttr.Attribute(XNameNamespace + "Name");
                XAttribute source = partAttr.Attribute("Source");

                if (name != null && source != null)
                {
                    // GetResourceStream reads from the package stream, which may have been left at
                    // a later position by an earlier part, so it is rewound before each lookup.
                    if (xapSri.Stream.Position != 0)
                    {
                        xapSri.Stream.Seek(0, SeekOrigin.Begin);
                    }
                    StreamResourceInfo stream = Application.GetResourceStream(xapSri, new Uri(source.Value, UriKind.Relative));

                    if (stream == null)
                    {
                        // One retry after a short random wait of 50 to 69 ms; a second null is
                        // treated as a missing part.
                        System.Threading.Thread.Sleep(new Random().Next(50,70));
                        stream = Application.GetResourceStream(xapSri, new Uri(source.Value, UriKind.Relative));
                    }

                    // If there is no such part. Exception is thrown
                    if (stream == null)
                    {
                        throw new PlatformComponentLoadException("Failed to get resource stream from" + source.Value);
                    }

                    AssemblyPart ap = new AssemblyPart();
                    Assembly a = ap.Load(stream.Stream);

                    // Every part is loaded, but only the part whose x:Name matches
                    // EntryPointAssembly becomes the main assembly, and its version must equal the
                    // manifest version exactly.
                    if (a != null && entryPointAssemblyAttr.Value == name.Value)
                    {
                        AssemblyName assemblyName = new AssemblyName(a.FullName);
                        bool isSame = assemblyName.Version == clientData.Version;
                        if (isSame)
                        {
                            mainAssembly = a;
                        }
                        else
                        {
                            throw new PlatformComponentLoadException("Assembly version for " + clientData.Name + "does not match CM.xml");
                        }
                    }
                }
            }

            // Reached when no part matched EntryPointAssembly or the matching part failed to load.
            if (mainAssembly == null)
            {
                throw new PlatformComponentLoadException("No entry point assembly loaded from " + clientData.Name);
            }

            return mainAssembly;
        }

        /// <summary>
        /// This method does the resource merging
        /// </summary>
        /// <param name="newComponent">New client component</param>
        private static void MergeResources(PlatformComponentBase newComponent)
        {
            // Per Client Instance : Resource merging is per client component because some resource could share the 
            // same key value. e.g. Resource A is a style and Resource B is a datatemplate and they share the same 
            // key (most likely by accident). If shared, one of them will be considered a duplicate and dropped client 
            // will then render the resource incorrectly.
            List<string> resourceKeyList = newComponent.ResourceKeyList;
            // The first component to register a key wins; a later component with the same key
            // keeps its own copy and does not replace the shared one.
            foreach (string key in resourceKeyList)
            {
                if (!PlatformApplicationCore.Rsrc.Contains(key))
                {
                    // Each key listed in ResourceKeyList must exist in the component's own
                    // Resources, otherwise the indexer returns nothing useful for the shared
                    // store.
                    PlatformApplicationCore.Rsrc.Add(key, newComponent.Resources[key]);
                }
            }
        }

        /// <summary>
        /// Helper method to get deployment node from xap file
        /// </summary>
        /// <param name="xapSri">StreamResourceInfo</param>
        /// <returns>Returns the first deployment node</returns>
        private static XElement GetDeploymentNode(StreamResourceInfo xapSri)
        {
            StreamResourceInfo sri = Application.GetResourceStream(xapSri, new Uri(AppManifest, UriKind.Relative));
            if (sri == null)
            {
                throw new PlatformComponentLoadException("Failed to load AppManifest.xaml");
            }
            XDocument xdoc = XDocument.Load(sri.Stream);
            // The root element must be Deployment in the deployment namespace; any other root is
            // rejected.
            XElement deploymentNode = xdoc.Element(DefaultNamespace + "Deployment");
            if (deploymentNode == null)
            {
                throw new PlatformComponentLoadException("Failed to load component - No deployment node found in AppManifest.xaml");
            }
            return deploymentNode;
        }

        /// <summary>
        /// Event handler when application is starting up
        /// </summary>
        /// <param name="sender">Object that send this event</param>
        /// <param name="e">Startup event args</param>
        void Application_Startup(object sender, StartupEventArgs e)
        {
            // This method is intentionally left blank
        }

        /// <summary>
        /// Event handler when application is exiting
        /// </summary>
        /// <param name="sender">Object that send this event</param>
        /// <param name="e">Exit event args</param>
        void Application_Exit(object sender, EventArgs e)
        {
            // This method is intentionally left blank
        }

        /// <summary>
        /// Event handler when application has unhandled exception
        /// </summary>
        /// <param name="sender">Object that send this event</param>
        /// <param name="e">Unhandled error event args</param>
        void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // The message is built but not used or shown, and the exception is not marked handled.
            string errorMsg = "PlatformComponentBase Unhandled Exception!!!\r\n";
            if (e != null && e.ExceptionObject != null)
            {
                errorMsg += string.Format(CultureInfo.InvariantCulture, "\r\nMessage:\r\n{0}\r\n\r\nStackTrace:\r\n{1}", e.ExceptionObject.Message, e.ExceptionObject.StackTrace);
            }
        }
        #endregion
    }
}
