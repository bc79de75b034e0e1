/*
 * Declares the script-callable lifecycle contract for an entry class loaded from a XAP. The loader
 * casts the created instance to this interface and calls PlatformLoaded with the platform object
 * and window handle.
 */
using System.Windows.Browser;

namespace Microsoft.Msn.PlatformExtension
{
    public interface IPlatformApplication
    {
        [ScriptableMember]
        void PlatformLoaded(ScriptObject platform, int hwnd);
        [ScriptableMember]
        void PlatformUnloaded();
        [ScriptableMember]
        void CreateInstance(int type, string data, int globalId);
        [ScriptableMember]
        void DestroyInstance();
        [ScriptableMember]
        void CreateContext(long contextId);
        [ScriptableMember]
        void ActivateContext(long contextId);
        [ScriptableMember]
        void DestroyContext(long contextId);
    }
}
