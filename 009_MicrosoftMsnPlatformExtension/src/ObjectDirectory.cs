namespace Microsoft.Msn.PlatformExtension
{
    using System;
    using System.Windows.Browser;

    /// <summary>
    /// Wraps the native object directory, where native objects and published managed objects are
    /// found by node type and namespace.
    /// </summary>
    public class ObjectDirectory
    {
        private const string FindNodeString = "FindNode";
        private const string FindChildString = "FindChild";
        private const string RegisterNodeString = "RegisterNode";
        private const string UnregisterNodeString = "UnregisterNode";

        private ScriptObject nativeDirectory;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectDirectory"/> class.
        /// </summary>
        /// <param name="nativeDirectory">The native directory object.</param>
        internal ObjectDirectory(ScriptObject nativeDirectory)
        {
            if (nativeDirectory == null)
            {
                throw new ObjectDisposedException("nativeDirectory");
            }

            this.nativeDirectory = nativeDirectory;
        }

        /// <summary>
        /// Finds a top-level node.
        /// </summary>
        /// <param name="nodeType">node type</param>
        /// <param name="ns">namespace</param>
        /// <returns>the node, or null when there is none</returns>
        public ScriptObject FindNode(string nodeType, string ns)
        {
            return (ScriptObject)this.nativeDirectory.Invoke(FindNodeString, nodeType, ns);
        }

        /// <summary>
        /// Finds a child of a node.
        /// </summary>
        /// <param name="parentNode">the parent node</param>
        /// <param name="nodeType">node type</param>
        /// <param name="ns">namespace</param>
        /// <returns>the node, or null when there is none</returns>
        public ScriptObject FindChild(ScriptObject parentNode, string nodeType, string ns)
        {
            return (ScriptObject)this.nativeDirectory.Invoke(FindChildString, parentNode, nodeType, ns);
        }

        /// <summary>
        /// Publishes a managed object under a node type and namespace.
        /// </summary>
        internal void RegisterNode(object target, string nodeType, string ns)
        {
            this.nativeDirectory.Invoke(RegisterNodeString, target, nodeType, ns);
        }

        /// <summary>
        /// Removes a published managed object.
        /// </summary>
        internal void UnregisterNode(object target)
        {
            this.nativeDirectory.Invoke(UnregisterNodeString, target);
        }
    }
}
