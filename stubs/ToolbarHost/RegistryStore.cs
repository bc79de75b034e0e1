// Part of the plain stand-in for the native toolbar program: the registry, kept in a file of the profile.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NativeToolbar
{
    /// <summary>
    /// The toolbar's registry: keys (paths, case-insensitive) holding string, DWORD and multi-string values,
    /// saved to registry.xml in the profile after every change.
    /// </summary>
    public sealed class RegistryFile
    {
        private readonly string file;
        private readonly Dictionary<string, Dictionary<string, object>> keys = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);

        public RegistryFile(string file)
        {
            this.file = file;
            if (!File.Exists(file))
            {
                return;
            }
            foreach (XElement key in XElement.Load(file).Elements("Key"))
            {
                Dictionary<string, object> values = Key((string)key.Attribute("Path"), true);
                foreach (XElement value in key.Elements("Value"))
                {
                    string type = (string)value.Attribute("Type");
                    values[(string)value.Attribute("Name")] = type == "DWORD" ? double.Parse(value.Value, CultureInfo.InvariantCulture)
                        : type == "MultiString" ? value.Elements("String").Select(s => s.Value).ToArray() : (object)value.Value;
                }
            }
        }

        public object Get(string key, string name)
        {
            lock (keys)
            {
                Dictionary<string, object> values = Key(key, false);
                if (values == null || !values.TryGetValue(name ?? string.Empty, out object value))
                {
                    throw new InvalidOperationException("No registry value " + key + "\\" + name);
                }
                return value;
            }
        }

        public bool Exists(string key, string name)
        {
            lock (keys)
            {
                return Key(key, false)?.ContainsKey(name ?? string.Empty) == true;
            }
        }

        public void Set(string key, string name, object value)
        {
            lock (keys)
            {
                Key(key, true)[name ?? string.Empty] = value;
                Save();
            }
        }

        public void DeleteValue(string key, string name)
        {
            lock (keys)
            {
                Dictionary<string, object> values = Key(key, false);
                if (values == null || !values.Remove(name ?? string.Empty))
                {
                    throw new InvalidOperationException("No registry value " + key + "\\" + name);
                }
                Save();
            }
        }

        public void DeleteKey(string key)
        {
            lock (keys)
            {
                string path = Normalize(key);
                List<string> gone = keys.Keys.Where(k => k.Equals(path, StringComparison.OrdinalIgnoreCase) || k.StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase)).ToList();
                if (gone.Count == 0)
                {
                    throw new InvalidOperationException("No registry key " + key);
                }
                gone.ForEach(k => keys.Remove(k));
                Save();
            }
        }

        /// <summary>The names of the direct subkeys of key.</summary>
        public IEnumerable<string> SubKeys(string key)
        {
            lock (keys)
            {
                string prefix = Normalize(key) + "\\";
                return keys.Keys.Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    .Select(k => k.Substring(prefix.Length).Split('\\')[0]).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            }
        }

        private static string Normalize(string key) => string.Join("\\", (key ?? string.Empty).Split('\\').Where(s => s.Length > 0));

        private Dictionary<string, object> Key(string key, bool create)
        {
            string path = Normalize(key);
            // Only the exact path gets an entry. Setting a value under A\B\C creates no A\B, so
            // Get or Exists on A\B finds nothing in this stub, unlike the Windows registry, where
            // creating a key also creates its missing parents. SubKeys of A still lists B, taken
            // from the longer path.
            if (!keys.TryGetValue(path, out Dictionary<string, object> values) && create)
            {
                keys[path] = values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            }
            return values;
        }

        private void Save()
        {
            new XElement("Registry", keys.Select(k => new XElement("Key", new XAttribute("Path", k.Key), k.Value.Select(v => new XElement("Value",
                new XAttribute("Name", v.Key),
                new XAttribute("Type", v.Value is double ? "DWORD" : v.Value is string[] ? "MultiString" : "String"),
                v.Value is string[] list ? list.Select(s => new XElement("String", s)) : (object)System.Convert.ToString(v.Value, CultureInfo.InvariantCulture)))))).Save(file);
        }
    }

    /// <summary>The registry store of one top-level key (NativeHost.CreateRegistryStore); failures throw InvalidOperationException.</summary>
    public sealed class RegistryStore : NativeObject
    {
        private readonly RegistryFile registry;
        private readonly string top;

        public RegistryStore(RegistryFile registry, string topLevelKey)
        {
            this.registry = registry;
            top = topLevelKey + "\\";
        }

        public string GetStringValue(string keyPath, string valueName) => registry.Get(top + keyPath, valueName) as string
            ?? throw new InvalidOperationException("Not a string value: " + valueName);

        public void SetStringValue(string keyPath, string valueName, string value) => registry.Set(top + keyPath, valueName, value ?? string.Empty);

        public object GetDWORDValue(string keyPath, string valueName) => registry.Get(top + keyPath, valueName) as double?
            ?? throw new InvalidOperationException("Not a DWORD value: " + valueName);

        /// <summary>
        /// This stub keeps any double as a DWORD, fractions and negatives included, and checks no
        /// range, unlike a Windows registry DWORD, which holds a 32-bit unsigned integer.
        /// </summary>
        public void SetDWORDValue(string keyPath, string valueName, double value) => registry.Set(top + keyPath, valueName, value);

        public void EnumRegKey(string keyPath, List<string> names) => names.AddRange(registry.SubKeys(top + keyPath));

        public void GetMultiStringValue(string keyPath, string valueName, List<string> values) =>
            values.AddRange(registry.Get(top + keyPath, valueName) as string[] ?? throw new InvalidOperationException("Not a multi-string value: " + valueName));

        public void SetMultiStringValue(string keyPath, string valueName, string[] values) => registry.Set(top + keyPath, valueName, values ?? new string[0]);

        /// <summary>(key, name, value, maxEntries) appends value and keeps the last maxEntries; (key, name, maxEntries) only trims.</summary>
        public void AppendMultiStringValue(string keyPath, string valueName, object valueOrMax, object maxEntries)
        {
            List<string> values = new List<string>();
            try
            {
                GetMultiStringValue(keyPath, valueName, values);
            }
            catch (InvalidOperationException)
            {
            }
            if (maxEntries != null)
            {
                values.Add((string)valueOrMax);
            }
            int max = System.Convert.ToInt32(maxEntries ?? valueOrMax, CultureInfo.InvariantCulture);
            registry.Set(top + keyPath, valueName, values.Skip(Math.Max(0, values.Count - max)).ToArray());
        }

        public void DeleteValue(string keyPath, string valueName) => registry.DeleteValue(top + keyPath, valueName);

        public void DeleteKey(string keyPath) => registry.DeleteKey(top + keyPath);
    }
}
