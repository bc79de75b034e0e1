using System;
using System.Windows.Browser;
using System.Threading;
using System.Collections.Generic;

namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// Registry access through a host store created for one top-level key. Every call is sent to
    /// the host's dispatcher thread, and a host InvalidOperationException becomes a false return
    /// value.
    /// </summary>
    public sealed class Registry: IDisposable
    {
        private ScriptObject nativeRegStore;

        /// <summary>
        /// We will create instance of this class through PlatformApplicationBase
        /// </summary>
        internal Registry(String topLevelKey)
        {
            // create a registry object of the top level key
            nativeRegStore = PlatformApplicationBase.NativeHost.CreateRegistryStore(topLevelKey);
        }

        /// <summary>
        /// Dispose the native object
        /// </summary>
        public void Dispose()
        {
            // No check reads this field for null, so any call after Dispose fails with
            // NullReferenceException.
            nativeRegStore = null;
        }

        public Boolean GetStringValue(String keyPath, String valueName, out String val)
        {
            val = String.Empty;
            Object retVal;
            Boolean success = InvokeOnUIThread("GetStringValue", out retVal, keyPath, valueName);
            if (success)
            {
                // This is a direct cast, so a non-string value from the host throws
                // InvalidCastException.
                val = (String)retVal;
            }
            return success;
        }

        public Boolean SetStringValue(String keyPath, String valueName, String value)
        {
            Object retVal;
            return InvokeOnUIThread("SetStringValue", out retVal, keyPath, valueName, value);
        }

        public Boolean GetDWORDValue(String keyPath, String valueName, out Nullable<int> val)
        {
            val = null;
            Object retVal;
            Boolean success = InvokeOnUIThread("GetDWORDValue", out retVal, keyPath, valueName);
            if (success)
            {
                // Reading double from the script as that is the type it is sent in
                Nullable<double> d = (Nullable<double>)retVal;
                if (d.HasValue)
                {
                    val = Convert.ToInt32(d.Value);
                }
            }
            return success;
        }

        public Boolean SetDWORDValue(String keyPath, String valueName, int value)
        {
            Object retVal;
            // The value is passed as a double to match the number type on the script side.
            return InvokeOnUIThread("SetDWORDValue", out retVal, keyPath, valueName, (double)value);
        }

        /// <summary>
        /// Used to enumerate the names of all values and sub-keys under the given key.
        /// </summary>
        /// <param name="keyPath">relative path to the key</param>
        /// <param name="values">list of value names under the given key</param>
        /// <returns>TRUE if success, FALSE otherwise</returns>
        public Boolean EnumRegKey(String keyPath, out List<String> values)
        {
            Boolean success = true;
            values = new List<string>();

            List<string> vals = new List<string>();
            Object retVal;
            // The host fills the list that is passed in. On failure the caller gets an empty list,
            // never a partial one.
            success = InvokeOnUIThread("EnumRegKey", out retVal, keyPath, vals);
            
            if (success)
            {
                values = vals;
            }
            return success;
        }

        public Boolean GetMultiStringValue(String keyPath, String valueName, out List<String> val)
        {
            val = new List<String>();
            Boolean success = true;
            List<string> vals = new List<string>();
            Object retVal;
            success = InvokeOnUIThread("GetMultiStringValue", out retVal, keyPath, valueName, vals);

            if (success)
            {
                val = vals;
            }
            return success;
        }

        public Boolean SetMultiStringValue(String keyPath, String valueName, String[] value)
        {
            Object retVal;
            return InvokeOnUIThread("SetMultiStringValue", out retVal, keyPath, valueName, value);
        }

        public Boolean AppendMultiStringValue(String keyPath, String valueName, String value, int maxEntries)
        {
            Object retVal;
            return InvokeOnUIThread("AppendMultiStringValue", out retVal, keyPath, valueName, value, (UInt32)maxEntries);
        }

        /// <summary>
        /// For a given regKey and a regName, delete the value
        /// </summary>
        public Boolean DeleteValue(String keyPath, String valueName)
        {
            Object retVal;
            return InvokeOnUIThread("DeleteValue", out retVal, keyPath, valueName);
        }

        public Boolean DeleteKey(String keyPath)
        {
            Object retVal;
            return InvokeOnUIThread("DeleteKey", out retVal, keyPath);
        }

        /// <summary>
        /// Private function that will invoke the method on JS object on UI thread.
        /// </summary>
        /// <param name="methodName">method on JS Object that needs to be called on UI thread</param>
        /// <param name="val">Out parameter</param>
        /// <param name="args">list of arguments to the method</param>
        /// <returns>return bool success</returns>
        private Boolean InvokeOnUIThread(String methodName, out Object val, params object[] args)
        {
            Boolean success = true;
            Object retVal = null;

            // On the UI thread the host is called directly. Only InvalidOperationException is
            // turned into false, and any other exception propagates.
            if (nativeRegStore.Dispatcher.CheckAccess())
            {
                try
                {
                    retVal = nativeRegStore.Invoke(methodName, args);
                }
                catch (InvalidOperationException)
                {
                    success = false;
                }
            }
            else
            {
                // Off the UI thread, the call is queued to the dispatcher and this thread blocks
                // until it runs. Calling from a thread the dispatcher itself is waiting on would
                // deadlock.
                ManualResetEvent evt = new ManualResetEvent(false);
                nativeRegStore.Dispatcher.BeginInvoke(delegate
                {
                    try
                    {
                        // Inside the dispatcher the recursive call passes CheckAccess and takes
                        // the direct branch. Setting the event in finally wakes the waiting thread
                        // even when that branch throws, but the exception then stays on the UI
                        // thread and success keeps its initial value of true.
                        success = InvokeOnUIThread(methodName, out retVal, args);
                    }
                    finally
                    {
                        evt.Set();
                    }
                });
                evt.WaitOne();
                evt.Close();
            }
            val = retVal;
            return success;
        }
    }
}
