/*
 * Abstract Application base that holds a static ResourceDictionary, which the loader sets to its
 * own Resources.
 */
using System.Windows;

namespace Microsoft.Msn.PlatformExtension
{
    public abstract class PlatformApplicationCore : System.Windows.Application
    {
        public static ResourceDictionary Rsrc { get; set; }

        protected PlatformApplicationCore()
        {
        }
    }
}
