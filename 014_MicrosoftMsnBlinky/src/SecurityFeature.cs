/*
 * Models one browser security feature: its status, whether the user ignored it, and the fix and
 * alternate actions offered for it. Status arrives through OnStatusChange, which stores it and
 * raises StatusChange with PolicyDisabled reported as AdminAttention. A feature with a dependency
 * re-raises its own status whenever the dependency changes. The ignore flag is stored in
 * App.Storage under "Security", keyed by the feature name, and Ignore and RemoveIgnore broadcast
 * the change through the native event registrar. Display strings are looked up in AppStrings by
 * the part of the enum name before the underscore.
 */
using System;
using Microsoft.Toolbar.Blinky.Config;
using Microsoft.Msn.PlatformExtension;
using System.ComponentModel;

namespace Microsoft.Msn.Blinky
{
    /// <summary>
    /// BrowserAgnosticName cuts each name at its underscore, so every member needs one.
    /// PopupBlocker_IE and PopupBlocker_FF share the "PopupBlocker" string keys.
    /// </summary>
    public enum Sec
    {
        PopupBlocker_IE = 0,
        PhishingFilter_IE,
        PhishingSite_IE,
        PopupBlocker_FF,
        PhishingFilter_FF
    }

    public class SecurityFeature
    {
        private new const string IgnorePath = "Security";

        private SecurityFeature dependency;
        private System.Action fix;
        private System.Action alt;
        private Sec name;
        private bool ignored;
        private SecurityStatus status = SecurityStatus.Unknown;
        /// <summary>
        /// Starts true, so the first read of Ignored goes to storage.
        /// </summary>
        private bool dirty = true;
        string loggingName;
        bool ignorable;
        /// <summary>
        /// Gates SatisfyDependencies and DependencyChange; OnStatusChange sets it to true.
        /// </summary>
        bool readyToUse = false;

        /// <summary>
        /// Empty default so statusChange can be invoked without a null check.
        /// </summary>
        private Action<SecurityFeature, SecurityStatus> statusChange = delegate(SecurityFeature sender, SecurityStatus s) {};


        public SecurityFeature(Sec name, SecLogging loggingName, System.Action fix, System.Action alt)
            : this(name, loggingName, fix, alt, null, true, true) { }

        public SecurityFeature(Sec name, SecLogging loggingName, System.Action fix, System.Action alt, SecurityFeature dependency, bool ignorable, bool readyToUse)
        {
            this.name = name;
            this.loggingName = loggingName.ToString();
            this.fix = fix;
            this.alt = alt;
            this.dependency = dependency;
            this.ignorable = ignorable;
            this.readyToUse = readyToUse;
            if (dependency != null)
            {
                // Detached again in CleanUp.
                dependency.StatusChange += new Action<SecurityFeature, SecurityStatus>(DependencyChange);
            }
        }

        

        public event Action<SecurityFeature, SecurityStatus> StatusChange
        {
            // Synchronized accessors lock on the instance while changing the delegate list.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                statusChange += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                statusChange -= value;
            }
        }

        #region Properties
        public Sec Name
        {
            get
            {
                return this.name;
            }
            
        }

        public SecurityStatus Status
        {
            get
            {
                // Only PolicyDisabled is remapped. Description, FixButton, AltActionText and
                // StatusString still read the raw status field.
                return (status == SecurityStatus.PolicyDisabled)? SecurityStatus.AdminAttention : status;
            }
        }

        public string BrowserAgnosticName
        {
            get {
                string temp = Name.ToString();
                // For example, "PhishingSite_IE" yields "PhishingSite".
                return temp.Substring(0, temp.IndexOf('_'));
            }
        }

        public string Title
        {
            get
            {
                return AppStrings.Instance[BrowserAgnosticName + "Title"];
            }
        }

        public string Description
        {
            get
            {

                // Keyed by the raw status, e.g. "PhishingFilter" + "Description" + the status
                // name.
                return AppStrings.Instance[BrowserAgnosticName + "Description" + status.ToString()];
            }
        }

        public string FixButton
        {
            get
            {

                return (status == SecurityStatus.PolicyDisabled)?
                     AppStrings.Instance[BrowserAgnosticName + "FixButtonDoesNotExist"] :
                     AppStrings.Instance[BrowserAgnosticName + "FixButton"];
            }
            
        }

        public string AltActionText
        {

            get
            {
                // Same precedence as Alt: ignored gives the un-ignore text; Safe or not ignorable
                // gives the plain alt text; otherwise the ignore text.
                return (Ignored) ? AppStrings.Instance[BrowserAgnosticName + "RemoveIgnoreAltActionText"] :
                   ((status == SecurityStatus.Safe || !ignorable)?
                     AppStrings.Instance[BrowserAgnosticName + "AltActionText"] :
                     AppStrings.Instance[BrowserAgnosticName + "IgnoreAltActionText"]);
            }
        }

        public string StatusString
        {
            get
            {
                return (status == SecurityStatus.Safe)?
             AppStrings.Instance[BrowserAgnosticName + "TitleStatusSafe"] :
             AppStrings.Instance["ItemTitleStatus" + status.ToString()];
                
            }
        }

        public bool Ignored
        {
            get
            {
                if (dirty)
                {
                    // A missing stored value reads as not ignored.
                    ignored = (App.Storage.GetBooleanValue(IgnorePath, name.ToString(), true)) ?? false;
                }
                return this.ignored;
            }
        }

        internal string LoggingName
        {
            get
            {
                return this.loggingName;
            }
        }

        internal bool ExpandByDefault { get; set; }

        #endregion

        #region Fix and Ignore
        public void Fix()
        {
            if (this.fix != null)
            {
                Logging.Instance.AddElement("fx", this.loggingName);
                this.fix();
            }
        }

        public void Alt()
        {

            // Un-ignores first. Otherwise, a status ranked above Safe on an ignorable feature is
            // ignored; else the alternate action runs.
            if (Ignored == true)
            {
                this.RemoveIgnore();
            }
            else if ((int)status > (int)SecurityStatus.Safe && this.ignorable)
            {
                this.Ignore();
            }
            else if (this.alt != null)
            {
                Logging.Instance.AddElement("gt", this.loggingName);
                this.alt();
            }
        }

        #endregion

        #region Status
        public void OnStatusChange(SecurityStatus status)
        {
			readyToUse = true;
			Microsoft.Msn.Toolbar.Common.ToolbarControls.Tracing.Instance.LogTrace("TraceInfo", "SecurityCenter", this.Name + " Setting Status: " + status.ToString() + ((this.ignored) ? " / Ignored" : string.Empty));
            this.status = status;
            // Listeners get PolicyDisabled as AdminAttention, matching the Status property.
            this.statusChange(this, (status == SecurityStatus.PolicyDisabled)? SecurityStatus.AdminAttention : status);
            SecurityCenterEvents.UpdateDailyLoggingStatus();
        }
		#endregion

        #region Ignored

        public void IgnoreUpdated()
        {
            this.dirty = true;
        }

        private static void RaiseIgnoreUpdatedEvent()
        {
            // The broadcaster is disposed by the using block, and nothing is raised when it is
            // null.
            using (Broadcaster broadcaster = PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Broadcaster("BlinkyNodeType", "BlinkyNameSpace", 0))
            {
                if (broadcaster != null)
                {
                    broadcaster.RaiseEvent(0, new object[] { "blinky" });
                }
            }
        }

        private void Ignore()
        {
            Logging.Instance.AddElement("ig", this.loggingName);
            this.ignored = true;
            App.Storage.SetBooleanValue(IgnorePath, name.ToString(), true, true);
            // Re-raising the unchanged status makes listeners recompute with the new ignore flag.
            this.OnStatusChange(this.status);
            SecurityFeature.RaiseIgnoreUpdatedEvent();
        }


        private void RemoveIgnore()
        {
            Logging.Instance.AddElement("ug", this.loggingName);
            this.ignored = false;
            // Deleting rather than storing false works because a missing value reads as not
            // ignored.
            App.Storage.DeleteValue(IgnorePath, name.ToString(), true);
            this.OnStatusChange(this.status);
            SecurityFeature.RaiseIgnoreUpdatedEvent();
        }
        #endregion

        internal bool SatisfyDependencies()
        {
            // A dependency counts as met only when its mapped Status is Safe, so PolicyDisabled
            // (reported as AdminAttention) does not meet it.
            return (
                    (this.readyToUse) &&
                    (this.dependency == null || this.dependency.Status == SecurityStatus.Safe)
                   );
        }

        private void DependencyChange(SecurityFeature sender, SecurityStatus s)
        {
            // Dependency changes are not forwarded before this feature has received its first
            // status.
            if (readyToUse)
            {
                this.OnStatusChange(this.status);
            }
        }
        internal void CleanUp()
        {
            if (dependency != null)
            {
                dependency.StatusChange -= new Action<SecurityFeature, SecurityStatus>(DependencyChange);
            }
        }
    }




}
