namespace Microsoft.Msn.PlatformExtension
{
    using System;

    /// <summary>
    /// Publishes a managed object in the native object directory, so that native code and other
    /// components can call its ScriptableMember methods and deliver events to it by name.
    /// </summary>
    public class ManagedRemoteObject : IDisposable
    {
        private object target;

        /// <summary>
        /// Gets the published object, or null when nothing is registered.
        /// </summary>
        internal object Target
        {
            get { return this.target; }
        }

        /// <summary>
        /// Publishes an object under a node type and namespace. A previously published object is
        /// removed first.
        /// </summary>
        /// <typeparam name="T">type of the published object</typeparam>
        /// <param name="target">the object to publish</param>
        /// <param name="nodeType">node type</param>
        /// <param name="ns">namespace</param>
        public void Register<T>(T target, string nodeType, string ns)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            this.Unregister();
            PlatformApplicationBase.NativeHost.ObjectDirectory.RegisterNode(target, nodeType, ns);
            this.target = target;
        }

        /// <summary>
        /// Removes the published object from the directory.
        /// </summary>
        public void Unregister()
        {
            if (this.target != null)
            {
                object oldTarget = this.target;
                this.target = null;
                PlatformApplicationBase.NativeHost.ObjectDirectory.UnregisterNode(oldTarget);
            }
        }

        /// <summary>
        /// Removes the published object from the directory.
        /// </summary>
        public void Dispose()
        {
            this.Unregister();
            GC.SuppressFinalize(this);
        }
    }
}
