using System;
using System.Windows.Browser;

namespace Microsoft.Msn.PlatformExtension
{   
    /// <summary>
    /// Sole purpose of this class is just to launch the process at startup.
    /// The process is launched from a path stored in the registry.
    /// </summary>
    [global::System.CLSCompliant(true)]
    [ScriptableType]
    public sealed class ProcessLauncher : IDisposable
    {
        private ScriptObject processLauncherSDK;

        public ProcessLauncher(ScriptObject sdk)
        {
            if (null == sdk)
            {
                // A null script object is reported as NullReferenceException, not
                // ArgumentNullException.
                throw new NullReferenceException();
            }
            processLauncherSDK = (ScriptObject)sdk.Invoke("GetProcessLauncher"); 
        }

        public Boolean LaunchProcessFromRegistry(String regHive, String regKey, String regName)
        {
            Boolean result = false;
            if (null == processLauncherSDK)
            {
                // After Dispose, calls throw ObjectDisposedException.
                throw new ObjectDisposedException("this.ProcessLauncherSDK");
            }
            
            Object[] parameters = new Object[3];
            parameters[0] = regHive; parameters[1] = regKey; parameters[2] = regName;
            // The three registry strings go to the host unchanged and in this order, and the
            // host's boolean result is returned.
            result = (Boolean)processLauncherSDK.Invoke("LaunchProcessFromRegistry", parameters);
            return result;
        }

        public void Dispose()
        {
            processLauncherSDK = null;
            GC.SuppressFinalize(this);
        }
    }
}
