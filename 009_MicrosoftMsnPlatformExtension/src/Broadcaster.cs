using System;
using System.Windows.Browser;

namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// This is the class that broadcast events. Each instance of a Broadcaster will correspond to 
    /// a native object that contains the subscribers.
    /// </summary>
    public class Broadcaster : IDisposable
    {
        // Holds a reference to the native object to which events are forwarded.
        private ScriptObject nativeEventSubscriber;

        /// <summary>
        /// Constructor used to construct Broadcaster.
        /// </summary>
        /// <param name="nativeEventSubscriber">The corresponding native object.</param>
        internal Broadcaster(ScriptObject nativeEventSubscriber)
        {
            // A null subscriber is accepted; RaiseEvent then does nothing.
            this.nativeEventSubscriber = nativeEventSubscriber;
        }

        /// <summary>
        /// This method is called to raise the event to the corresponding object.
        /// </summary>
        /// <param name="eventId">The enumerate which represents the type of 
        /// event to be raised</param>
        /// <param name="args">The parameters to the event to be raised</param>
        public void RaiseEvent(int eventId, object[] args)
        {
            if (nativeEventSubscriber != null)
            {
                // The page script receives the event id and the arguments array as two values, not
                // as spread parameters.
                nativeEventSubscriber.Invoke("DispatchEvent", new object[] { eventId, args });
            }
        }

        /// <summary>
        /// Dispose the Broadcaster.
        /// </summary>
        public void Dispose()
        {
            // After Dispose, RaiseEvent silently does nothing rather than throwing.
            this.nativeEventSubscriber = null;
        }
    }
}
