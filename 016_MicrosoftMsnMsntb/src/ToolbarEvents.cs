namespace Microsoft.Msn.Msntb
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Browser;
    using System.Windows.Threading;
    using Microsoft.Msn.PlatformExtension;

    /// <summary>
    /// Events between the toolbar and its flyouts. Every flyout is a plug-in instance of its own,
    /// so a Fire goes out through the host's broadcaster and reaches the subscribers of every
    /// instance of the component, this one included, on their UI threads.
    /// </summary>
    [ScriptableType]
    public class ToolbarEvents
    {
        private const string NodeType = "ObsidianToolbarEvents";
        private const string Namespace = "ObsidianToolbarEvents";
        private const string Callback = "OnToolbarEvent";

        private static ToolbarEvents instance = new ToolbarEvents();

        private ManagedRemoteObject remoteObject;

        private ToolbarEvents()
        {
        }

        private enum EventId
        {
            ChildChannelFlyoutClosed = 1,
            ChildOtherFlyoutClosed,
            ChannelButtonsUpdated,
            ChildChannelButtonsUpdated,
            OpenFlyoutFromOverflow,
            MsnButtonClicked,
            BreakingNewsUpdate,
            FlyoutContentDownloaded,
            WeatherDataUpdated,
            StocksDataUpdated,
            StockTickerSettingsChange,
            SearchRewardsButtonClick,
            RewardsInteraction,
            StopPrivateModeIEMessageIgnored,
            AutoFillProfileDataUpdated,
            AutoFillUpdate,
            ButtonCustomizationComplete,
            StartContentDownload,
            StopContentDownload,
            ChannelFlyoutClosed,
            DragDropStarted,
            SendExeLaunchPing
        }

        public static ToolbarEvents Instance
        {
            get { return instance; }
        }

        public event Action<string> ChildChannelFlyoutClosed;

        public event Action<string> ChildOtherFlyoutClosed;

        public event Action ChannelButtonsUpdated;

        public event Action<int> ChildChannelButtonsUpdated;

        public event Action<string> OpenFlyoutFromOverflow;

        public event Action<string> MsnButtonClicked;

        public event Action<string> BreakingNewsUpdate;

        public event Action<string> FlyoutContentDownloaded;

        public event Action WeatherDataUpdated;

        public event Action StocksDataUpdated;

        public event Action<string> StockTickerSettingsChange;

        public event Action SearchRewardsButtonClick;

        public event Action<string> RewardsInteraction;

        public event Action StopPrivateModeIEMessageIgnored;

        public event Action AutoFillProfileDataUpdated;

        public event Action ButtonCustomizationComplete;

        public event Action StartContentDownload;

        public event Action StopContentDownload;

        public event Action ChannelFlyoutClosed;

        public event Action<string> SendExeLaunchPing;

        /// <summary>
        /// Joins this instance to the component's events. data is the creating control's data;
        /// the events do not depend on it.
        /// </summary>
        public static void Initialize(Dictionary<string, string> data, Dispatcher dispatcher)
        {
            if (instance.remoteObject == null)
            {
                instance.remoteObject = new ManagedRemoteObject();
                instance.remoteObject.Register(instance, NodeType, Guid.NewGuid().ToString());
                foreach (EventId id in Enum.GetValues(typeof(EventId)))
                {
                    PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(instance.remoteObject, Callback, NodeType, Namespace, id);
                }
            }
        }

        /// <summary>
        /// Leaves the component's events and drops this instance's handlers.
        /// </summary>
        public static void Dispose()
        {
            if (instance.remoteObject != null)
            {
                PlatformApplicationBase.NativeHost.EventRegistrar.UnsubscribeAll(instance.remoteObject);
                instance.remoteObject.Dispose();
            }

            instance = new ToolbarEvents();
        }

        /// <summary>
        /// Called by the host for every event raised by any instance.
        /// </summary>
        [ScriptableMember]
        public void OnToolbarEvent(int eventId, string data)
        {
            switch ((EventId)eventId)
            {
                case EventId.ChildChannelFlyoutClosed:
                    Raise(this.ChildChannelFlyoutClosed, data);
                    break;
                case EventId.ChildOtherFlyoutClosed:
                    Raise(this.ChildOtherFlyoutClosed, data);
                    break;
                case EventId.ChannelButtonsUpdated:
                    Raise(this.ChannelButtonsUpdated);
                    break;
                case EventId.ChildChannelButtonsUpdated:
                    if (this.ChildChannelButtonsUpdated != null)
                    {
                        this.ChildChannelButtonsUpdated(int.Parse(data, CultureInfo.InvariantCulture));
                    }

                    break;
                case EventId.OpenFlyoutFromOverflow:
                    Raise(this.OpenFlyoutFromOverflow, data);
                    break;
                case EventId.MsnButtonClicked:
                    Raise(this.MsnButtonClicked, data);
                    break;
                case EventId.BreakingNewsUpdate:
                    Raise(this.BreakingNewsUpdate, data);
                    break;
                case EventId.FlyoutContentDownloaded:
                    Raise(this.FlyoutContentDownloaded, data);
                    break;
                case EventId.WeatherDataUpdated:
                    Raise(this.WeatherDataUpdated);
                    break;
                case EventId.StocksDataUpdated:
                    Raise(this.StocksDataUpdated);
                    break;
                case EventId.StockTickerSettingsChange:
                    Raise(this.StockTickerSettingsChange, data);
                    break;
                case EventId.SearchRewardsButtonClick:
                    Raise(this.SearchRewardsButtonClick);
                    break;
                case EventId.RewardsInteraction:
                    Raise(this.RewardsInteraction, data);
                    break;
                case EventId.StopPrivateModeIEMessageIgnored:
                    Raise(this.StopPrivateModeIEMessageIgnored);
                    break;
                case EventId.AutoFillProfileDataUpdated:
                    Raise(this.AutoFillProfileDataUpdated);
                    break;
                case EventId.ButtonCustomizationComplete:
                    Raise(this.ButtonCustomizationComplete);
                    break;
                case EventId.StartContentDownload:
                    Raise(this.StartContentDownload);
                    break;
                case EventId.StopContentDownload:
                    Raise(this.StopContentDownload);
                    break;
                case EventId.ChannelFlyoutClosed:
                    Raise(this.ChannelFlyoutClosed);
                    break;
                case EventId.SendExeLaunchPing:
                    Raise(this.SendExeLaunchPing, data);
                    break;
            }
        }

        public void FireChildChannelFlyoutClosed(string id)
        {
            Fire(EventId.ChildChannelFlyoutClosed, id);
        }

        public void FireChildOtherFlyoutClosed(string name)
        {
            Fire(EventId.ChildOtherFlyoutClosed, name);
        }

        public void FireChannelButtonsUpdated()
        {
            Fire(EventId.ChannelButtonsUpdated, null);
        }

        public void FireChildChannelButtonsUpdated(int overflowCount)
        {
            Fire(EventId.ChildChannelButtonsUpdated, overflowCount.ToString(CultureInfo.InvariantCulture));
        }

        public void FireOpenFlyoutFromOverflow(string id)
        {
            Fire(EventId.OpenFlyoutFromOverflow, id);
        }

        public void FireMsnButtonClicked(string id)
        {
            Fire(EventId.MsnButtonClicked, id);
        }

        public void FireBreakingNewsUpdate(string id)
        {
            Fire(EventId.BreakingNewsUpdate, id);
        }

        public void FireFlyoutContentDownloaded(string content)
        {
            Fire(EventId.FlyoutContentDownloaded, content);
        }

        public void FireWeatherDataUpdated()
        {
            Fire(EventId.WeatherDataUpdated, null);
        }

        public void FireStockTickerSettingsChange(string action)
        {
            Fire(EventId.StockTickerSettingsChange, action);
        }

        public void FireRewardsInteraction(string interaction)
        {
            Fire(EventId.RewardsInteraction, interaction);
        }

        public void FireStopPrivateModeIEMessageIgnored()
        {
            Fire(EventId.StopPrivateModeIEMessageIgnored, null);
        }

        public void FireAutoFillProfileDataUpdated()
        {
            Fire(EventId.AutoFillProfileDataUpdated, null);
        }

        /// <summary>
        /// Tells other components that AutoFill was switched on or off.
        /// </summary>
        public void FireAutoFillUpdate()
        {
            Fire(EventId.AutoFillUpdate, null);
        }

        public void FireOnButtonCustomizationComplete()
        {
            Fire(EventId.ButtonCustomizationComplete, null);
        }

        public void FireStartContentDownload()
        {
            Fire(EventId.StartContentDownload, null);
        }

        public void FireStopContentDownload()
        {
            Fire(EventId.StopContentDownload, null);
        }

        public void FireChannelFlyoutClosed()
        {
            Fire(EventId.ChannelFlyoutClosed, null);
        }

        /// <summary>
        /// Tells other components that a button is being dragged.
        /// </summary>
        public void FireDragDropStarted(string id)
        {
            Fire(EventId.DragDropStarted, id);
        }

        /// <summary>
        /// Asks for the usage ping of a launched program to be sent.
        /// </summary>
        public void FireSendExeLaunchPing(string url)
        {
            Fire(EventId.SendExeLaunchPing, url);
        }

        private static void Raise(Action handler)
        {
            if (handler != null)
            {
                handler();
            }
        }

        private static void Raise(Action<string> handler, string data)
        {
            if (handler != null)
            {
                handler(data);
            }
        }

        private static void Fire(EventId id, string data)
        {
            using (Broadcaster broadcaster = PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Broadcaster(NodeType, Namespace, (int)id))
            {
                broadcaster.RaiseEvent((int)id, new object[] { (int)id, data });
            }
        }
    }
}
