/*
 * Carries a pair of integer positions, Xpos and Ypos, as event data; both stay settable after
 * construction.
 */
namespace Microsoft.Msn.PlatformExtension {
    using System;

    public class SDKMouseEventArgs : EventArgs {
        public SDKMouseEventArgs(int xpos, int ypos) {
            this.Xpos = xpos;
            this.Ypos = ypos;
        }

        /// <summary>
        /// Both positions start at zero.
        /// </summary>
        public SDKMouseEventArgs() {
            this.Xpos = 0;
            this.Ypos = 0;
        }

        public int Xpos {
            get;
            set;
        }

        public int Ypos {
            get;
            set;
        }
    }
}
