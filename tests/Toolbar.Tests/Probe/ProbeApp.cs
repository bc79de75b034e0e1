// Test helper: a plain platform application that the tests pack as Chameleon.xap and Highlander.xap, so the
// Loader starts it in the host like the shell, and the platform rules can be checked inside an instance.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Toolbar.Chameleon
{
    /// <summary>
    /// A platform application that the tests drive through static helpers; each helper reaches the
    /// running instance through Current, and the received field links OnProbeEvent to Received.
    /// </summary>
    public class App : PlatformApplicationBase
    {
        /// <summary>
        /// Holds the last value passed to OnProbeEvent; it is static, so every Received call sees
        /// it, and it stays null until an event arrives.
        /// </summary>
        private static string received;

        protected override string SeaportLoggingDestinationProtected => "Probe";

        protected override int SeaportLoggingInteractionLinkIdProtected => 0;

        protected override bool SeaportLoggingEnabledProtected => false;

        public override void ReloadApplications(Guid compGuid)
        {
        }

        /// <summary>
        /// Each call registers a new component through AddComponent and opens the storage file for
        /// the Guid it gets.
        /// </summary>
        public static PlatformStorageFile Store(string component) => new PlatformStorageFile(AddComponent(component));

        /// <summary>
        /// Builds the component's ClientData from a one-application manifest and adds it to the
        /// current application; the cast throws if Current is not this App.
        /// </summary>
        public static Guid AddComponent(string name) =>
            ((App)Current).AddComponentData(new ClientManifestProbe(name).Data);

        /// <summary>Called by the host's event dispatch.</summary>
        [ScriptableMember]
        public void OnProbeEvent(string value)
        {
            received = value;
        }

        public static string Subscribe(string nodeType, string ns, int eventId)
        {
            ManagedRemoteObject remote = new ManagedRemoteObject();
            // The instance is registered under nodeType and ns first, so the subscription below
            // can target it by the method name "OnProbeEvent", which must match the scriptable
            // method above.
            remote.Register((App)Current, nodeType, ns);
            NativeHost.EventRegistrar.Notify_Subscribe(remote, "OnProbeEvent", nodeType, ns, eventId);
            return "subscribed";
        }

        public static string Broadcast(string nodeType, string ns, int eventId, string value)
        {
            // Looks up the broadcaster for the same node type, namespace and event id, and raises
            // the event with value as its one argument, matching OnProbeEvent's single string
            // parameter.
            NativeHost.EventRegistrar.Notify_Broadcaster(nodeType, ns, eventId).RaiseEvent(eventId, new object[] { value });
            return "raised";
        }

        public static string Received() => received;

        public static string StorageRoundTrip()
        {
            // Writes one value of each kind, then reads each back into a ';'-joined string; Bool
            // is written with the last flag true and read with both flags, and the false read and
            // the Missing read are compared to null.
            using (Storage storage = new Storage(Store("Probe")))
            {
                storage.SetStringValue("Values", "Plain", "text", false);
                storage.SetIntValue("Values", "Int", -42, false);
                storage.SetDoubleValue("Values", "Double", 2.5, false);
                storage.SetBooleanValue("Values", "Bool", true, true);
                storage.SetMultiStringValue("Values", "Multi", new List<string> { "a", "b" }, false);
                // Appends to the list that was set to a,b, so the read below joins all three
                // entries.
                storage.AppendMultiStringValue("Values", "Multi", "c", false);
                storage.SetEncryptedStringValue("Values", "Secret", "hidden words", false);
                return string.Join(";",
                    storage.GetStringValue("Values", "Plain", false),
                    storage.GetIntValue("Values", "Int", false),
                    storage.GetDoubleValue("Values", "Double", false),
                    storage.GetBooleanValue("Values", "Bool", true),
                    storage.GetBooleanValue("Values", "Bool", false) == null,
                    string.Join(",", storage.GetMultiStringValue("Values", "Multi", false)),
                    storage.GetDecryptedStringValue("Values", "Secret", false),
                    storage.GetStringValue("Values", "Missing", false) == null);
            }
        }

        public static string StoreOperations()
        {
            using (PlatformStorageFile store = Store("Files"))
            {
                store.CreateDirectory("A\\B");
                using (Stream stream = store.CreateFile("A\\B\\one.txt"))
                {
                    stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
                }
                // Append mode puts the fourth byte after the three written above, so the length
                // read back is 3 + 1 = 4 when appending works.
                using (Stream stream = store.OpenFile("A\\B\\one.txt", FileMode.Append, FileAccess.Write))
                {
                    stream.Write(new byte[] { 4 }, 0, 1);
                }
                long length;
                using (Stream stream = store.OpenFile("A\\B\\one.txt", FileMode.Open, FileAccess.Read))
                {
                    length = stream.Length;
                }
                // "A\\*" lists the directories under A, and "A\\B\\*" lists the files in B, joined
                // as dirs/files.
                string listed = string.Join(",", store.GetDirectoryNames("A\\*")) + "/" + string.Join(",", store.GetFileNames("A\\B\\*"));
                // Tries to delete B while one.txt is still in it, and records whether that
                // succeeded instead of letting an IOException end the method.
                bool notEmptyDeleted = Deleted(() => store.DeleteDirectory("A\\B"));
                // The file has to go before B can be deleted; A itself is kept, so the last check
                // reports whether it survived B's removal.
                store.DeleteFile("A\\B\\one.txt");
                store.DeleteDirectory("A\\B");
                return string.Join(";", length, listed, notEmptyDeleted, store.FileExists("A\\B\\one.txt"), store.DirectoryExists("A\\B"), store.DirectoryExists("A"));
            }
        }

        public static void CreateFlyout()
        {
            Guid id = AddComponent("Probe");
            Flyout flyout = new Flyout(id, new Dictionary<string, string> { { "a", "1" }, { "b", "x" } });
            // Passes a fractional width (300.5) so that the host's handling of the rectangle can
            // be checked.
            flyout.Create(new Rect(10, 20, 300.5, 200), new Size(400, 400), WindowStyle.Popup, WindowStyleExtended.None);
        }

        public static string LoadConfigs(string instanceLink, string distribLink, string locale)
        {
            string result = null;
            System.Threading.ManualResetEvent loaded = new System.Threading.ManualResetEvent(false);
            ResourceMgr manager = null;
            SystemInformation.SearchBoxFormCode = "PRBE01";
            // The manager is built and loaded on the dispatcher while this thread blocks on the
            // event, which the load callback sets after it has filled result.
            Dispatcher.BeginInvoke(() =>
            {
                manager = new ResourceMgr("ProbeNamespace", new Storage(Store("Probe")), "Resources", "Toolbar.Tests", "Toolbar.Tests", "Probe/appsettings.xml", () =>
                {
                    result = string.Join(";",
                        Text(manager.PrimaryGlobalSettingOverrides), Text(manager.PrimarySettingOverrides),
                        Text(manager.DistribGlobalSettingsOverrides), Text(manager.DistribSettingOverrides),
                        Text(manager.InstanceGlobalSettingsOverrides), Text(manager.InstanceSettingOverrides),
                        manager.CurrentCulture.Name);
                    loaded.Set();
                });
                manager.Load(instanceLink, distribLink, locale, "Bing", "GEN");
            });
            // If the callback has not run within 30 s, the wait ends and result is still null.
            loaded.WaitOne(30000);
            return result;
        }

        /// <summary>
        /// Gives "-" for a null element; otherwise it concatenates each child as name=value with no
        /// separator, so &lt;a&gt;1&lt;/a&gt;&lt;b&gt;2&lt;/b&gt; gives "a=1b=2".
        /// </summary>
        private static string Text(System.Xml.Linq.XElement overrides) =>
            overrides == null ? "-" : string.Concat(overrides.Elements().Select(e => e.Name.LocalName + "=" + e.Value));

        /// <summary>
        /// Returns true when delete returns, and false only on IOException; any other exception
        /// propagates.
        /// </summary>
        private static bool Deleted(Action delete)
        {
            try
            {
                delete();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }

    /// <summary>Builds the ClientData of a component the way the manifest gives it.</summary>
    internal sealed class ClientManifestProbe
    {
        public ClientManifestProbe(string name)
        {
            string xml = "<CM><Applications><Toolbar><Application Enabled=\"1\" Name=\"" + name + "\" Path=\"" + name +
                "\" Version=\"1.0.0.0\" PlatformLowVersion=\"1.0.0.0\" PlatformHighVersion=\"9.9.9.9\" Assembly=\"" + name +
                "\"/></Toolbar></Applications></CM>";
            // Parses the manifest from UTF-8 bytes, ignores the out result and keeps the entry
            // keyed by name.
            Data = ClientManifest.PopulateClientDataStructure(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)), out _)[name];
        }

        public ClientData Data { get; }
    }
}
