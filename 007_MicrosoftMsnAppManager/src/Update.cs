using System;
using System.Globalization;

namespace Microsoft.Msn.AppManager.Client
{
    /// <summary>
    /// The update counters of this client, kept in storage under Updates (version independent) so
    /// that the scheduling survives a restart: failed attempts since the last success, the time of
    /// the last success, and whether the last cycle finished.
    /// </summary>
    internal class Update
    {
        private const string FailedUpdatesName = "FailedUpdates";
        private const string LastSuccUpdateName = "LastSuccUpdate";
        private const string UpdateFinishedName = "UpdateFinished";

        internal Update()
        {
            this.FailedUpdates = App.StorageObject.GetIntValue(AppManager.Updates, FailedUpdatesName, true) ?? 0;
            this.UpdateFinished = App.StorageObject.GetBooleanValue(AppManager.Updates, UpdateFinishedName, true) ?? true;
            DateTime lastSuccUpdate;
            string stored = App.StorageObject.GetStringValue(AppManager.Updates, LastSuccUpdateName, true);
            if (DateTime.TryParse(stored, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out lastSuccUpdate))
            {
                this.LastSuccUpdate = lastSuccUpdate;
            }
        }

        internal int FailedUpdates { get; set; }

        internal DateTime LastSuccUpdate { get; set; }

        internal bool UpdateFinished { get; set; }

        internal void WriteContents()
        {
            App.StorageObject.SetIntValue(AppManager.Updates, FailedUpdatesName, this.FailedUpdates, true);
            App.StorageObject.SetStringValue(AppManager.Updates, LastSuccUpdateName, this.LastSuccUpdate.ToString("o", CultureInfo.InvariantCulture), true);
            App.StorageObject.SetBooleanValue(AppManager.Updates, UpdateFinishedName, this.UpdateFinished, true);
        }
    }
}
