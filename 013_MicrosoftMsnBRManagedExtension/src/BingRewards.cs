    /*
     * Turns notifications from the native host into .NET events. The constructor registers a
     * ManagedRemoteObject that wraps this instance. SubscribeToBingRewardsEvents then asks the
     * host's EventRegistrar to route six numbered notifications to the scriptable On... methods.
     * Each of those methods traces the call and raises the matching event with the id and data.
     * Dispose reverses this: it unsubscribes the same ids, clears other subscriptions on the
     * object, unregisters it and drops the reference, and after that subscribing again does
     * nothing.
     */
    #region Using directives

    using System;
    using System.Resources;
    using System.Windows.Browser;
    using Microsoft.Msn.PlatformExtension;

    #endregion

    namespace Microsoft.Msn.BRManagedExtension
    {
        /// <summary>
        /// Carries the event id and the data string from a scriptable handler to subscribers; the
        /// string is passed through unchanged.
        /// </summary>
        public class RewardsEventArgs : System.EventArgs
        {
            private long           id;
            private string        data;

            
            public RewardsEventArgs() : base()
            {                
            }
            
            public RewardsEventArgs(long eventId, string data) : this()
            {
                this.EventId = eventId;
                this.data    = data;                
            }
            
            public long EventId
            {
                get
                {
                    return this.id;
                }
                set
                {
                    this.id = value;
                }
            }
            
            public string EventData
            {
                get
                {
                    return this.data;
                }
                set
                {
                    this.data = value;
                }
            }
        }

        /// <summary>
        /// Same shape as RewardsEventArgs, but OnRewardsPointsRecieved has already parsed the data
        /// into an int.
        /// </summary>
        public class RewardsPointEventArgs : System.EventArgs
        {
            private long           id;
            private int    rewardsPoints;
                        
            public RewardsPointEventArgs() : base()
            {                
            }
            
            public RewardsPointEventArgs(long eventId, int points) : this()
            {
                this.EventId = eventId;
                this.rewardsPoints = points;
            }
            
            public long EventId
            {
                get
                {
                    return this.id;
                }
                set
                {
                    this.id = value;
                }
            }
           
            public int RewardsPoints
            {
                get
                {
                    return this.rewardsPoints;
                }
                set
                {
                    this.rewardsPoints = value;
                }
            }
        }
        
        [ScriptableType]
        public class BingRewardsEvents : IDisposable
        {
            #region Constants

            /// <summary>
            /// This node type and the namespace below are passed in the same way to every
            /// Notify_Subscribe and Notify_Unsubscribe call in this class.
            /// </summary>
            private const string NodeTypeBingRewardsEvents = "BINGREWARDS_EVENTS_NODE";
            private const string NamespaceBingRewardsEvents = "BINGREWARDS_EVENTS";
            /// <summary>
            /// SetupEventRegistration registers this instance under this name, together with a GUID
            /// string that is new for each instance.
            /// </summary>
            private const string BingRewardsEventsListener = "BingRewardsEventsListener";

            #endregion

            #region Delegates 

            public delegate void BingRewardsEventHandler(object source, RewardsEventArgs e);
            public delegate void BingRewardsPointRecievedHandler(object source, RewardsPointEventArgs e);

            #endregion

            #region Members

            /// <summary>
            /// Host-side registration of this instance. It is null only after Dispose, and then
            /// both SubscribeToBingRewardsEvents and Dispose do nothing.
            /// </summary>
            private ManagedRemoteObject bingRewardsEventsObject;

            /// <summary>
            /// True only while Dispose runs, so a nested Dispose call made during the host calls
            /// returns at once.
            /// </summary>
            private bool disposing = false;
            /// <summary>
            /// True from a successful SubscribeToBingRewardsEvents until Dispose. It stops the six
            /// subscriptions from being made twice and tells Dispose whether the per-id
            /// unsubscribes are needed.
            /// </summary>
            private bool bingRewardsEventsSubscribed = false;

            #endregion

            #region Events

            /// <summary>
            /// Each event is raised only by the scriptable method with the matching name. When an
            /// event has no handlers it is null and is skipped.
            /// </summary>
            public event BingRewardsEventHandler BingRewardsNotificationRecieved;
            public event BingRewardsPointRecievedHandler BingRewardsPointRecieved;
            public event BingRewardsEventHandler BingRewardsHeadersChanged;
            public event BingRewardsEventHandler BingRewardsVisualStateChanged;
            public event BingRewardsEventHandler BingRewardsPromotionStateChanged;
            public event BingRewardsEventHandler BingRewardsClientStateChanged;

            #endregion

            #region Constructor

            /// <summary>
            /// Registration happens here, but no notifications are requested until
            /// SubscribeToBingRewardsEvents is called.
            /// </summary>
            public BingRewardsEvents()
            {
                this.SetupEventRegistration();
            }

            #endregion

            #region Public Function

            public void SubscribeToBingRewardsEvents()
            {
                // The flag is set before the host calls, so a repeat call, even one made while
                // these calls run, does nothing.
                if (this.bingRewardsEventsObject != null && !this.bingRewardsEventsSubscribed)
                {
                    this.bingRewardsEventsSubscribed = true;
                    // Each call pairs the name of one scriptable method below with an id. Dispose
                    // unsubscribes by the same six ids, so an id added or changed here must also
                    // change there.
                    PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(bingRewardsEventsObject, "OnRewardsNotificationRecieved", NodeTypeBingRewardsEvents, NamespaceBingRewardsEvents, 10000);
                    PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(bingRewardsEventsObject, "OnRewardsPointsRecieved", NodeTypeBingRewardsEvents, NamespaceBingRewardsEvents, 10001);
                    PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(bingRewardsEventsObject, "OnRewardsHeadersChangedRecieved", NodeTypeBingRewardsEvents, NamespaceBingRewardsEvents, 10002);
                    PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(bingRewardsEventsObject, "OnRewardsVisualStateChangedRecieved", NodeTypeBingRewardsEvents, NamespaceBingRewardsEvents, 10003);
                    PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(bingRewardsEventsObject, "OnRewardsPromotionStateChanged", NodeTypeBingRewardsEvents, NamespaceBingRewardsEvents, 10004);
                    PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(bingRewardsEventsObject, "OnRewardsClientStateChanged", NodeTypeBingRewardsEvents, NamespaceBingRewardsEvents, 10008);
                }
            }

            #endregion

            #region Scriptable Function

            [ScriptableMember]
            public void OnRewardsNotificationRecieved(long eventId, string data)
            {
                // The using block keeps the trace open around the handler calls and closes it even
                // if a handler throws.
                using (EtwTrace trace = new EtwTrace(new EtwTracer(), string.Format("TracePerformance : BingRewardsEvents : RewardsNotificationRecieved : {0}", data)))
                {
                    // Reading the event into no local is fine here because the null check and the
                    // raise happen on the same call path; with no subscribers the data is only
                    // traced.
                    if (this.BingRewardsNotificationRecieved != null)
                    {
                        this.BingRewardsNotificationRecieved(this, new RewardsEventArgs(eventId, data));
                    }
                }
            }

            [ScriptableMember]
            public void OnRewardsPointsRecieved(long eventId, string data)
            {
                // The data is traced as the raw string before any parsing happens.
                using (EtwTrace trace = new EtwTrace(new EtwTracer(), string.Format("TracePerformance : BingRewardsEvents : RewardsPointsRecieved : {0}", data)))
                {
                    if (this.BingRewardsPointRecieved != null)
                    {
                        // Parsing happens only when there is a listener. "42" gives RewardsPoints
                        // 42. Text such as "12.5" throws FormatException, a value beyond the int
                        // range throws OverflowException, and null throws ArgumentNullException;
                        // each of these leaves this method.
                        this.BingRewardsPointRecieved(this, new RewardsPointEventArgs(eventId, Int32.Parse(data)));
                    }
                }
            }

            [ScriptableMember]
            public void OnRewardsHeadersChangedRecieved(long eventId, string data)
            {
                using (EtwTrace trace = new EtwTrace(new EtwTracer(), string.Format("TracePerformance : BingRewardsEvents : RewardsHeadersChangedRecieved : {0}", data)))
                {
                    if (this.BingRewardsHeadersChanged != null)
                    {
                        this.BingRewardsHeadersChanged(this, new RewardsEventArgs(eventId, data));
                    }
                }
            }

            [ScriptableMember]
            public void OnRewardsVisualStateChangedRecieved(long eventId, string data)
            {
                using (EtwTrace trace = new EtwTrace(new EtwTracer(), string.Format("TracePerformance : BingRewardsEvents : RewardsVisualStateChangedRecieved : {0}", data)))
                {
                    if (this.BingRewardsVisualStateChanged != null)
                    {
                        this.BingRewardsVisualStateChanged(this, new RewardsEventArgs(eventId, data));
                    }
                }
            }

            [ScriptableMember]
            public void OnRewardsPromotionStateChanged(long eventId, string data)
            {
                using (EtwTrace trace = new EtwTrace(new EtwTracer(), string.Format("TracePerformance : BingRewardsEvents : RewardsPromotionStateChanged : {0}", data)))
                {
                    if (this.BingRewardsPromotionStateChanged != null)
                    {
                        this.BingRewardsPromotionStateChanged(this, new RewardsEventArgs(eventId, data));
                    }
                }
            }

			[ScriptableMember]
            public void OnRewardsClientStateChanged(long eventId, string data)
            {
                using (EtwTrace trace = new EtwTrace(new EtwTracer(), string.Format("TracePerformance : BingRewardsEvents : RewardsClientStateChanged : {0}", data)))
                {
                    if (this.BingRewardsClientStateChanged != null)
                    {
                        this.BingRewardsClientStateChanged(this, new RewardsEventArgs(eventId, data));
                    }
                }
            }

			#endregion

            #region IDisposable Implementation

            /// <summary>
            /// Safe to call more than once. Once the object is null, every later call does nothing.
            /// </summary>
            public void Dispose()
            {
                if (!disposing)
                {
                    if (this.bingRewardsEventsObject != null)
                    {
                        disposing = true;

                        // The per-id unsubscribes run only if SubscribeToBingRewardsEvents
                        // actually subscribed; the flag is cleared first so a nested call does not
                        // repeat them.
                        if (bingRewardsEventsSubscribed)
                        {
                            this.bingRewardsEventsSubscribed = false;
                            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(bingRewardsEventsObject, NodeTypeBingRewardsEvents, NamespaceBingRewardsEvents, 10000);
                            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(bingRewardsEventsObject, NodeTypeBingRewardsEvents, NamespaceBingRewardsEvents, 10001);
                            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(bingRewardsEventsObject, NodeTypeBingRewardsEvents, NamespaceBingRewardsEvents, 10002);
                            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(bingRewardsEventsObject, NodeTypeBingRewardsEvents, NamespaceBingRewardsEvents, 10003);
                            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(bingRewardsEventsObject, NodeTypeBingRewardsEvents, NamespaceBingRewardsEvents, 10004);
                            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(bingRewardsEventsObject, NodeTypeBingRewardsEvents, NamespaceBingRewardsEvents, 10008);
                        }

                        // Clears whatever else is still registered for the object after the
                        // explicit unsubscribes.
                        PlatformApplicationBase.NativeHost.EventRegistrar.UnsubscribeAll(bingRewardsEventsObject);

                        // Dropping the reference means this instance can never subscribe again; a
                        // new BingRewardsEvents is needed.
                        bingRewardsEventsObject.Unregister();
                        bingRewardsEventsObject = null;

                        disposing = false;
                    }
                }
            }

            #endregion

            #region SetupEventRegistration

            /// <summary>
            /// Called only from the constructor. The null check keeps an existing registration from
            /// being replaced.
            /// </summary>
            private void SetupEventRegistration()
            {
                if (this.bingRewardsEventsObject == null)
                {
                    this.bingRewardsEventsObject = new ManagedRemoteObject();
                    this.bingRewardsEventsObject.Register<BingRewardsEvents>(this, BingRewardsEventsListener, Guid.NewGuid().ToString());
                }
            }

            #endregion
        }
    }
