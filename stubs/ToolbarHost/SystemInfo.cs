// Part of the plain stand-in for the native toolbar program: its settings, the system information and the user sysinfo store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NativeToolbar
{
    /// <summary>
    /// The host's settings: hostsettings.xml shipped with the host (or the file given with --settings), each
    /// value overridden by the same name in the profile's hostsettings.xml. Two sections: SystemInformation
    /// (the property bag the platform reads) and Host (browser and window values). A value is
    /// &lt;Value Name="..." Type="string|double|bool|null"&gt;text&lt;/Value&gt;; Type null removes it.
    /// </summary>
    public sealed class HostSettings
    {
        private readonly string overrideFile;

        public HostSettings(string shippedFile, string profileFile)
        {
            overrideFile = profileFile;
            Load(shippedFile);
            Load(profileFile);
        }

        public Dictionary<string, object> SystemInformation { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, object> Host { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public string HostString(string name) => Host.TryGetValue(name, out object value) ? System.Convert.ToString(value, CultureInfo.InvariantCulture) : null;

        public double HostNumber(string name) => Host.TryGetValue(name, out object value) ? System.Convert.ToDouble(value, CultureInfo.InvariantCulture) : 0;

        /// <summary>Removes a system information value, for good: the profile's settings file records it.</summary>
        public void RemoveSystemInformation(string name)
        {
            lock (SystemInformation)
            {
                SystemInformation.Remove(name);
                XElement settings = File.Exists(overrideFile) ? XElement.Load(overrideFile) : new XElement("HostSettings");
                XElement section = settings.Element("SystemInformation");
                if (section == null)
                {
                    settings.Add(section = new XElement("SystemInformation"));
                }
                section.Elements("Value").Where(v => string.Equals((string)v.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase)).Remove();
                section.Add(new XElement("Value", new XAttribute("Name", name), new XAttribute("Type", "null")));
                settings.Save(overrideFile);
            }
        }

        private void Load(string file)
        {
            if (file == null || !File.Exists(file))
            {
                return;
            }
            XElement settings = XElement.Load(file);
            Read(settings.Element("SystemInformation"), SystemInformation);
            Read(settings.Element("Host"), Host);
        }

        private static void Read(XElement section, Dictionary<string, object> values)
        {
            foreach (XElement value in section?.Elements("Value") ?? Enumerable.Empty<XElement>())
            {
                string name = (string)value.Attribute("Name");
                switch ((string)value.Attribute("Type") ?? "string")
                {
                    case "double": values[name] = double.Parse(value.Value, CultureInfo.InvariantCulture); break;
                    case "bool": values[name] = bool.Parse(value.Value); break;
                    case "null": values.Remove(name); break;
                    default: values[name] = value.Value; break;
                }
            }
        }
    }

    /// <summary>The system-information property bag (GetSystemInformation): read(name) and remove(name).</summary>
    public sealed class SystemInformationBag : NativeObject
    {
        private readonly HostSettings settings;

        public SystemInformationBag(HostSettings settings)
        {
            this.settings = settings;
        }

        public object read(string name)
        {
            lock (settings.SystemInformation)
            {
                return settings.SystemInformation.TryGetValue(name, out object value) ? value : null;
            }
        }

        public void remove(string name) => settings.RemoveSystemInformation(name);
    }

    /// <summary>The user sysinfo store (GetUserSysInfoRegStore): strings and numbers (read back as double), kept in the profile.</summary>
    public sealed class UserSysInfoStore : NativeObject
    {
        private readonly string file;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public UserSysInfoStore(string file)
        {
            this.file = file;
            if (File.Exists(file))
            {
                foreach (XElement value in XElement.Load(file).Elements("Value"))
                {
                    values[(string)value.Attribute("Name")] = (string)value.Attribute("Type") == "double"
                        ? double.Parse(value.Value, CultureInfo.InvariantCulture) : (object)value.Value;
                }
            }
        }

        public object Read(string name)
        {
            lock (values)
            {
                return values.TryGetValue(name, out object value) ? value : null;
            }
        }

        public void Write(string name, object value)
        {
            lock (values)
            {
                values[name] = value is string || value == null ? value ?? string.Empty : System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                new XElement("UserSysInfo", values.Select(v => new XElement("Value", new XAttribute("Name", v.Key),
                    new XAttribute("Type", v.Value is double ? "double" : "string"), System.Convert.ToString(v.Value, CultureInfo.InvariantCulture)))).Save(file);
            }
        }
    }
}
