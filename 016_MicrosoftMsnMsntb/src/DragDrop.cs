namespace Microsoft.Msn.Msntb
{
    using System.Windows.Browser;
    using Microsoft.Msn.PlatformExtension;

    /// <summary>
    /// What the native drag-and-drop loop calls while a button is dragged over this instance's
    /// window (x and y in window pixels).
    /// </summary>
    public interface IDragDropBridge
    {
        bool DragEnter(string id);

        void DragOver(int xpos, int ypos);

        void DragLeave();

        bool IsDropPoint(int xpos, int ypos);

        void Drop(string id, int xpos, int ypos);
    }

    /// <summary>
    /// Native drag and drop of buttons: the native side draws the captured image while the mouse
    /// moves and calls the registered bridge (the scriptable object "DragDropBridge") of the
    /// window under the mouse.
    /// </summary>
    internal static class DragDrop
    {
        private static IDragDropBridge bridge;
        private static bool registered;

        internal static void SetDragDropBridge(IDragDropBridge dragDropBridge)
        {
            bridge = dragDropBridge;
            if (!registered)
            {
                registered = true;
                HtmlPage.RegisterScriptableObject("DragDropBridge", new BridgeRegistration());
            }
        }

        internal static void RevokeDragDropBridge()
        {
            bridge = null;
        }

        /// <summary>
        /// Captures the screen area of the dragged button as the drag image.
        /// </summary>
        internal static void CaptureDragImage(int x, int y, int width, int height)
        {
            PlatformApplicationBase.NativeHost.Platform.Invoke("CaptureDragImage", x, y, width, height);
        }

        /// <summary>
        /// Runs the native drag loop for the button; returns when the button is dropped or the
        /// drag is cancelled.
        /// </summary>
        internal static void BeginDragDrop(string id)
        {
            PlatformApplicationBase.NativeHost.Platform.Invoke("BeginDragDrop", id);
        }

        /// <summary>
        /// The scriptable object the native side calls; it forwards to the current bridge.
        /// </summary>
        [ScriptableType]
        public sealed class BridgeRegistration
        {
            [ScriptableMember]
            public bool DragEnter(string id)
            {
                return bridge != null && bridge.DragEnter(id);
            }

            [ScriptableMember]
            public void DragOver(int xpos, int ypos)
            {
                if (bridge != null)
                {
                    bridge.DragOver(xpos, ypos);
                }
            }

            [ScriptableMember]
            public void DragLeave()
            {
                if (bridge != null)
                {
                    bridge.DragLeave();
                }
            }

            [ScriptableMember]
            public bool IsDropPoint(int xpos, int ypos)
            {
                return bridge != null && bridge.IsDropPoint(xpos, ypos);
            }

            [ScriptableMember]
            public void Drop(string id, int xpos, int ypos)
            {
                if (bridge != null)
                {
                    bridge.Drop(id, xpos, ypos);
                }
            }
        }
    }
}
