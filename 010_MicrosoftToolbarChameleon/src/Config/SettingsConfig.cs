/*
 * Builds one process-wide settings object by reading a Settings XML file through App.ResourceMgr
 * and then layering six override elements on top of it. Each layer goes through Update, which
 * copies recognized resource values into static SystemInformation fields and fills a
 * component-name map. Update then hands the element to a shell hook and creates or updates the
 * logging settings. Later layers overwrite earlier ones key by key. Initialize must clear the old
 * state before layering and broadcasts a markup change at the end, while OemFirstRunInitialize
 * only seeds a single map entry.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Toolbar.Chameleon.Config
{
    public partial class SettingsConfig
    {
        /// <summary>
        /// The constructor is private, so this object, created when the type is first used, is the
        /// only instance.
        /// </summary>
        static readonly SettingsConfig instance = new SettingsConfig();
        const string SettingsFileName = @"Settings/Settings.xml";
        const string SettingsElement = "Settings";
        const string SeaPortLoggingSettingsElement = "SeaPortLoggingSettings";

        /// <summary>
        /// Each initializer sets this to false at its start and back to true at its end. If a step
        /// throws in between, for example when Parse meets malformed text, it stays false.
        /// </summary>
        bool initialized;
        /// <summary>
        /// This stays null until the first non-null layer reaches Update. Initialize never resets
        /// it, so a second Initialize call updates the existing object instead of creating a new
        /// one.
        /// </summary>
        SeaPortLoggingSettingsConfig seaPortLoggingSettings;

        /// <summary>
        /// Assigning through the indexer replaces the whole list for a name, so a later layer
        /// replaces an earlier layer's list rather than adding to it.
        /// </summary>
        Dictionary<string, List<ControlType>> controlTypes = new Dictionary<string, List<ControlType>>();

        SettingsConfig()
        {
        }

        internal static SettingsConfig Instance
        {
            get { return SettingsConfig.instance; }
        }

        internal SeaPortLoggingSettingsConfig SeaPortLoggingSettings
        {
            get { return this.seaPortLoggingSettings; }
        }

        internal Dictionary<string, List<ControlType>> ControlTypes
        {
            get { return this.controlTypes; }
        }

        internal void Initialize()
        {
            this.initialized = false;
            string settingsText = App.ResourceMgr.GetTextFile(SettingsFileName);

            // A parse failure throws here, before anything is cleared, so the previous
            // controlTypes entries remain.
            XDocument doc = XDocument.Parse(settingsText);

            // Update only overwrites entries by name, so without this clear, names from an earlier
            // call would survive a reload.
            this.controlTypes.Clear();
            this.ClearShellSettings();
            this.Create(doc);
            // The order sets precedence: primary global, primary, distrib global, distrib,
            // instance global, then instance. If the primary layer maps a component to one type
            // and the instance layer maps it to another, the instance mapping remains. A null
            // override is skipped by Update.
            this.Update(App.ResourceMgr.PrimaryGlobalSettingOverrides);
            this.Update(App.ResourceMgr.PrimarySettingOverrides);
            this.Update(App.ResourceMgr.DistribGlobalSettingsOverrides);
            this.Update(App.ResourceMgr.DistribSettingOverrides);
            this.Update(App.ResourceMgr.InstanceGlobalSettingsOverrides);
            this.Update(App.ResourceMgr.InstanceSettingOverrides);
            this.initialized = true;

            // Make changes effective
            App.ResourceMgr.BroadcastResourceMarkupChange();
        }

        internal void OemFirstRunInitialize()
        {
            this.initialized = false;
            // No file is read and the map is not cleared, so any existing entries stay and only
            // AppManager is set, to a single Task entry.
            this.controlTypes["AppManager"] = new List<ControlType> { ControlType.Task };
            this.initialized = true;
        }

        /// <summary>
        /// An unrecognized Id is ignored. A Resource element without an Id or a Value attribute
        /// throws a NullReferenceException when .Value is read.
        /// </summary>
        static void GetResourceSettings(XElement settingsElement)
        {
            XElement resourceSettingsElement = settingsElement.Element("Resources");
            if (resourceSettingsElement != null)
            {
                IEnumerable<XElement> resources = resourceSettingsElement.Elements("Resource");

                foreach (XElement resource in resources)
                {
                    string id = resource.Attribute("Id").Value;

                    switch (id)
                    {
                        case "OCID":
                            SystemInformation.OCID = resource.Attribute("Value").Value;
                            break;
                        case "PC":
                            SystemInformation.PartnerCode = resource.Attribute("Value").Value;
                            break;
                        case "DefaultManagerFormCode":
                            SystemInformation.DefaultManagerFormCode = resource.Attribute("Value").Value;
                            break;
                        case "CashbackFormCode":
                            SystemInformation.CashbackFormCode = resource.Attribute("Value").Value;                           
                            break;
                        case "SearchBoxFormCode":
                            SystemInformation.SearchBoxFormCode = resource.Attribute("Value").Value;
                            break;
                        case "SearchGhostFormCode":
                            SystemInformation.SearchGhostFormCode = resource.Attribute("Value").Value;
                            break;
                        case "SearchHistoryFormCode":
                            SystemInformation.SearchHistoryFormCode = resource.Attribute("Value").Value;
                            break;
                        case "SearchSuggestionsFormCode":
                            SystemInformation.SearchSuggestionsFormCode = resource.Attribute("Value").Value;
                            break;
                        default:
                            break;
                    }
                }                
            }
        }

        // Implemented by the toolbar shell's part of this class (004/src/Config/SettingsConfig.cs); the task host has none.
        partial void ClearShellSettings();

        /// <summary>
        /// This is called with each non-null layer after its resource and component settings have
        /// been applied. If no part of the class implements it, the call does nothing.
        /// </summary>
        partial void UpdateShellSettings(XElement settingsElement);

        /// <summary>
        /// The root element must be named Settings. Otherwise Element returns null and Update
        /// applies nothing from the base file.
        /// </summary>
        void Create(XDocument settingsDoc)
        {
            if (settingsDoc == null)
            {
                throw new ArgumentNullException("settingsDoc");
            }

            XElement settingsElement = settingsDoc.Element(SettingsConfig.SettingsElement);
            this.Update(settingsElement);
        }
        
        void Update(XElement settingsElement)
        {
            if (settingsElement != null)
            {
                SettingsConfig.GetResourceSettings(settingsElement);

                this.GetComponentSettings(settingsElement);

                this.UpdateShellSettings(settingsElement);

                if (this.seaPortLoggingSettings == null)
                {
                    this.seaPortLoggingSettings = SeaPortLoggingSettingsConfig.Create(settingsElement);
                }
                else
                {
                    this.seaPortLoggingSettings.Update(settingsElement);
                }
            }
        }

        void GetComponentSettings(XElement settings)
        {
            XElement componentNames = settings.Element("ComponentTypes");

            if (componentNames != null)
            {
                foreach (XElement componentName in componentNames.Elements("Component"))
                {
                    string name = (string)componentName.Attribute("Name");
                    // The string casts give null when an attribute is missing. A missing Name then
                    // makes the dictionary indexer throw an ArgumentNullException.
                    this.controlTypes[name] = ClientData.ParseControl((string)componentName.Attribute("Type"));
                }
            }
        }
    }
}
