/*
 * Keeps named form-fill profiles in storage. Each profile is an XML document of ProfileItem
 * name/value pairs, saved encrypted under its own name. The list of names and the last used name
 * are plain values in the same "ProfileInfo" section. One profile at a time is cached in
 * curProfileInfo and curProfile, and GetValue, SetValue and IsProfileValid reload it when a
 * different name is asked for. SetValue changes only that cached document, so SaveProfile must
 * follow it to persist the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Msn.Msntb.AutoFill;
using Microsoft.Msn.Msntb.Config;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using Microsoft.Msn.Msntb;

namespace Microsoft.Msn.Msntb
{
    [CLSCompliant(false)]
    public class ProfileManager
    {
        private List<string> profileNames;
        private XDocument curProfileInfo;
        private string curProfile;
        private Microsoft.Msn.Toolbar.Common.ToolbarControls.Storage store;

        public ProfileManager()
        {
            this.profileNames = new List<string>();
            // Without a running app instance, store stays null until a subclass assigns it through
            // Store.
            if (App.CurrentInstance != null)
            {
                this.store = App.Storage;
            }
        }

        /// <summary>
        /// Counts the ProfileItem children of the root Profile element whose value is non-empty;
        /// with nothing loaded the result is 0.
        /// </summary>
        public int CountProfileItems()
        {
            int count = 0;
            if (this.curProfileInfo == null)
            {
                return count;
            }
            foreach (XElement element in this.curProfileInfo.Element("Profile").Elements("ProfileItem"))
            {
                if (!string.IsNullOrEmpty(element.Attribute("value").Value))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns the value of the first item named key. It returns an empty string when the
        /// profile name is empty or the key is absent, so a missing key and an empty value look the
        /// same.
        /// </summary>
        public string GetValue(string profileName, string key)
        {
            IEnumerable<XElement> items;
            if (!string.IsNullOrEmpty(profileName))
            {
                // Switching profiles replaces the cache, so SetValue changes to the previous
                // profile that were never saved are dropped.
                if (this.curProfile != profileName)
                {
                    this.LoadProfile(profileName);
                }
                items = from el in this.curProfileInfo.Root.Descendants("ProfileItem")
                    where (string)el.Attribute("name") == key
                    select el;
                if (items.Count<XElement>() > 0)
                {
                    return items.First<XElement>().Attribute("value").Value;
                }
            }
            return string.Empty;
        }

        public IEnumerable<string> GetProfileNames()
        {
            this.LoadProfileNames();
            return this.profileNames;
        }

        /// <summary>
        /// True when at least one item of the named profile has a non-empty value; the string cast
        /// gives null for a missing value attribute, which counts as empty.
        /// </summary>
        public bool IsProfileValid(string profileName)
        {
            bool flag = false;
            if (!string.IsNullOrEmpty(profileName))
            {
                if (this.curProfile != profileName)
                {
                    this.LoadProfile(profileName);
                }
                IEnumerable<XElement> items = from el in this.curProfileInfo.Root.Descendants("ProfileItem")
                    where !string.IsNullOrEmpty((string)el.Attribute("value"))
                    select el;
                if (items.Count<XElement>() > 0)
                {
                    flag = true;
                }
            }
            return flag;
        }

        /// <summary>
        /// When nothing is stored, an empty Profile document is parsed instead, so Root always
        /// exists for the queries in the other methods.
        /// </summary>
        public void LoadProfile(string profileName)
        {
            string profileXml = this.store.GetDecryptedStringValue("ProfileInfo", profileName, true);
            if (string.IsNullOrEmpty(profileXml))
            {
                profileXml = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new object[] { new XElement("Profile") }).ToString();
            }
            this.curProfileInfo = XDocument.Parse(profileXml);
            this.curProfile = profileName;
        }

        /// <summary>
        /// Rebuilds the list from storage and drops empty segments: "a||b|" gives ["a", "b"], and
        /// no stored value gives an empty list.
        /// </summary>
        private void LoadProfileNames()
        {
            this.profileNames.Clear();
            string storedNames = this.store.GetStringValue("ProfileInfo", "profilenames", true);
            if (storedNames != null)
            {
                foreach (string name in storedNames.Split(new char[] { '|' }))
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        this.profileNames.Add(name);
                    }
                }
            }
        }

        /// <summary>
        /// Also loads the returned profile into the cache; an empty result means no profile has
        /// been marked last used.
        /// </summary>
        public string LoadLastProfile()
        {
            string lastProfile = this.store.GetStringValue("ProfileInfo", "lastusedprofile", true);
            if (string.IsNullOrEmpty(lastProfile))
            {
                return string.Empty;
            }
            this.LoadProfile(lastProfile);
            return lastProfile;
        }

        /// <summary>
        /// The new name is "profile-" followed by a fresh GUID.
        /// </summary>
        public string NewProfile()
        {
            string profileName = "profile-" + Guid.NewGuid().ToString();
            this.curProfileInfo = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new object[] { new XElement("Profile") });
            this.curProfile = profileName;
            // Names are reread first so the saved list adds to what storage holds rather than to
            // an older in-memory copy.
            this.LoadProfileNames();
            this.profileNames.Add(profileName);
            this.SaveProfileNames();
            // Writes the empty profile and marks it last used, so LoadLastProfile returns it
            // afterwards.
            this.SaveProfile(profileName);
            return profileName;
        }

        /// <summary>
        /// The document is stored under the cached curProfile name, while profileName only sets the
        /// last-used value, so callers pass the name they loaded.
        /// </summary>
        public void SaveProfile(string profileName)
        {
            this.store.SetEncryptedStringValue("ProfileInfo", this.curProfile, this.curProfileInfo.ToString(), true);
            this.store.SetStringValue("ProfileInfo", "lastusedprofile", profileName, true);
        }

        private void SaveProfileNames()
        {
            string storedNames = string.Empty;
            foreach (string name in this.profileNames)
            {
                // Joins the names with "|" and no leading separator: ["a", "b"] becomes "a|b".
                storedNames = storedNames + ((storedNames.Length > 0) ? "|" : string.Empty) + name;
            }
            this.store.SetStringValue("ProfileInfo", "profilenames", storedNames, true);
        }

        /// <summary>
        /// Updates the first item named key, or appends a new ProfileItem to the root when none
        /// exists; unlike GetValue, this does not check for an empty profileName.
        /// </summary>
        public void SetValue(string profileName, string key, string value)
        {
            if (this.curProfile != profileName)
            {
                this.LoadProfile(profileName);
            }
            IEnumerable<XElement> items = from el in this.curProfileInfo.Root.Descendants("ProfileItem")
                where (string)el.Attribute("name") == key
                select el;
            if (items.Count<XElement>() > 0)
            {
                items.First<XElement>().Attribute("value").Value = value;
            }
            else
            {
                XElement content = new XElement("ProfileItem");
                content.SetAttributeValue("name", key);
                content.SetAttributeValue("value", value);
                this.curProfileInfo.Root.Add(content);
            }
        }

        /// <summary>
        /// These protected accessors give subclasses the cached state and the store directly,
        /// bypassing the reload logic in the public methods.
        /// </summary>
        protected List<string> ProfileNames
        {
            get
            {
                return this.profileNames;
            }
            set
            {
                this.profileNames = value;
            }
        }

        protected XDocument CurProfileInfo
        {
            get
            {
                return this.curProfileInfo;
            }
            set
            {
                this.curProfileInfo = value;
            }
        }

        protected string CurProfile
        {
            get
            {
                return this.curProfile;
            }
            set
            {
                this.curProfile = value;
            }
        }

        protected Microsoft.Msn.Toolbar.Common.ToolbarControls.Storage Store
        {
            get
            {
                return this.store;
            }
            set
            {
                this.store = value;
            }
        }
    }
}
