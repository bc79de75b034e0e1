namespace Microsoft.Msn.PlatformExtension
{
    using System;
    using System.Globalization;
    using System.Windows.Browser;

    /// <summary>
    /// Wraps the native event registrar. Subscribers are managed objects published with a
    /// ManagedRemoteObject; the native side calls the named ScriptableMember method on them when
    /// an event with the given node type, namespace and id is dispatched.
    /// </summary>
    public class EventRegistrar
    {
        private const string SubscribeString = "Subscribe";
        private const string UnsubscribeString = "Unsubscribe";
        private const string UnsubscribeAllString = "UnsubscribeAll";
        private const string GetBroadcasterString = "GetBroadcaster";

        private ScriptObject nativeRegistrar;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventRegistrar"/> class.
        /// </summary>
        /// <param name="nativeRegistrar">The native registrar object.</param>
        internal EventRegistrar(ScriptObject nativeRegistrar)
        {
            if (nativeRegistrar == null)
            {
                throw new ObjectDisposedException("nativeRegistrar");
            }

            this.nativeRegistrar = nativeRegistrar;
        }

        /// <summary>
        /// Subscribes a published object to a native event.
        /// </summary>
        /// <param name="target">the published object</param>
        /// <param name="callbackMethod">name of its ScriptableMember method to call</param>
        /// <param name="nodeType">node type of the event</param>
        /// <param name="ns">namespace of the event</param>
        /// <param name="eventId">event id</param>
        public void Subscribe(ManagedRemoteObject target, string callbackMethod, string nodeType, string ns, int eventId)
        {
            this.nativeRegistrar.Invoke(SubscribeString, GetTarget(target), callbackMethod, nodeType, ns, eventId);
        }

        /// <summary>
        /// Subscribes a published object to an event raised by native or managed code.
        /// </summary>
        /// <param name="target">the published object</param>
        /// <param name="callbackMethod">name of its ScriptableMember method to call</param>
        /// <param name="nodeType">node type of the event</param>
        /// <param name="ns">namespace of the event</param>
        /// <param name="eventId">event id</param>
        public void Notify_Subscribe(ManagedRemoteObject target, string callbackMethod, string nodeType, string ns, int eventId)
        {
            this.nativeRegistrar.Invoke(SubscribeString, GetTarget(target), callbackMethod, nodeType, ns, eventId);
        }

        /// <summary>
        /// Subscribes to an event whose id is given as an enum value.
        /// </summary>
        public void Notify_Subscribe(ManagedRemoteObject target, string callbackMethod, string nodeType, string ns, Enum eventId)
        {
            this.Notify_Subscribe(target, callbackMethod, nodeType, ns, Convert.ToInt32(eventId, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Removes one subscription of a published object.
        /// </summary>
        /// <param name="target">the published object</param>
        /// <param name="nodeType">node type of the event</param>
        /// <param name="ns">namespace of the event</param>
        /// <param name="eventId">event id</param>
        public void Notify_Unsubscribe(ManagedRemoteObject target, string nodeType, string ns, int eventId)
        {
            if (target != null && target.Target != null)
            {
                this.nativeRegistrar.Invoke(UnsubscribeString, target.Target, nodeType, ns, eventId);
            }
        }

        /// <summary>
        /// Removes a subscription to an event whose id is given as an enum value.
        /// </summary>
        public void Notify_Unsubscribe(ManagedRemoteObject target, string nodeType, string ns, Enum eventId)
        {
            this.Notify_Unsubscribe(target, nodeType, ns, Convert.ToInt32(eventId, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Removes every subscription of a published object.
        /// </summary>
        /// <param name="target">the published object</param>
        public void UnsubscribeAll(ManagedRemoteObject target)
        {
            if (target != null && target.Target != null)
            {
                this.nativeRegistrar.Invoke(UnsubscribeAllString, target.Target);
            }
        }

        /// <summary>
        /// Gets a broadcaster that raises the given event to all its subscribers.
        /// </summary>
        /// <param name="nodeType">node type of the event</param>
        /// <param name="ns">namespace of the event</param>
        /// <param name="eventId">event id</param>
        /// <returns>the broadcaster</returns>
        public Broadcaster Notify_Broadcaster(string nodeType, string ns, int eventId)
        {
            return new Broadcaster((ScriptObject)this.nativeRegistrar.Invoke(GetBroadcasterString, nodeType, ns, eventId));
        }

        /// <summary>
        /// A subscription needs a published object, since the native side calls back into it.
        /// </summary>
        private static object GetTarget(ManagedRemoteObject target)
        {
            if (target == null || target.Target == null)
            {
                throw new InvalidOperationException("The object must be registered before it subscribes to events");
            }

            return target.Target;
        }
    }
}
