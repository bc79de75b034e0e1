/*
 * Holds one session's id and the two window handles it was created with, and builds its WebBrowser
 * lazily from the id the first time Browser is read. Dispose releases that browser; the id and
 * handles never change after construction.
 */
namespace Microsoft.Msn.PlatformExtension {
    public class SessionState {
        private WebBrowser browser;
        private long frameWindowHandle;
        private long parentWindowHandle;
        private long id;

        private bool loadedOnce;

        internal SessionState(long id, long parentWindow, long frameWindow) {
            this.id = id;
            this.frameWindowHandle = frameWindow;
            this.parentWindowHandle = parentWindow;
        }

        public long SessionId {
            get { return this.id; }
        }

        public long ParentWindowHandle {
            get { return this.parentWindowHandle;}
        }

        public long FrameWindowHandle {
            get { return this.frameWindowHandle;}
        }

        public WebBrowser Browser {
            get {
                if (this.browser == null) {
                    this.browser = new WebBrowser(this.id);
                    // A browser that reports itself invalid is disposed and dropped, so Browser
                    // returns null and the next read tries again.
                    if (!this.browser.IsValid) {
                        this.browser.Dispose();
                        this.browser = null;
                    }
                }
                return this.browser;
            }
        }

        internal bool LoadedOnce {
            get { return this.loadedOnce; }
            set { this.loadedOnce = value; }
        }

        /// <summary>
        /// Clearing the field lets a later Browser read create a fresh one.
        /// </summary>
        internal void Dispose() {
            if (this.browser != null) {
                this.browser.Dispose();
                this.browser = null;
            }
        }
    }
}
