/*
 * Gets a datastore manager by invoking GetDatastore on a script SDK object, and opens files for
 * asynchronous reading through WebClient. Each file's URL is built from a fixed storage host,
 * RootPath and the file name. Dispose only drops the manager reference, so reads that have already
 * started are unaffected.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Net;

namespace Microsoft.Msn.PlatformExtension
{
    public class PlatformStorageCore : IDisposable
    {
        const string GetDatastore = "GetDatastore";
        const string ThisDataStoreError = "this.datastoreManager";

        public PlatformStorageCore(ScriptObject sdk)
        {
            RootPath = string.Empty;
            DatastoreManager = (ScriptObject)sdk.Invoke(GetDatastore);
            if (DatastoreManager == null)
            {
                // A null manager is reported as ObjectDisposedException naming the manager field.
                throw new ObjectDisposedException(ThisDataStoreError);
            }
        }

        protected ScriptObject DatastoreManager { get; set; }

        protected string RootPath { get; set; }

        public void Dispose()
        {
            DatastoreManager = null;
            GC.SuppressFinalize(this);
        }

        public void OpenReadOnlyStream(string filename, OpenReadCompletedEventHandler callback)
        {
            WebClient wc = new WebClient();
            // The caller's handler receives the stream after this method has returned.
            wc.OpenReadCompleted += callback;
            System.Text.StringBuilder sb = new System.Text.StringBuilder(@"http://msnstorage/");
            // Backslashes become slashes, so Applications\Chameleon.xap maps to
            // Applications/Chameleon.xap under the host; RootPath is prepended with no separator
            // added.
            sb.Append(RootPath.Replace('\\', '/'));
            sb.Append(filename.Replace('\\', '/'));
            Uri uri = new Uri(sb.ToString());
            wc.OpenReadAsync(uri);
        }
    }
}
