using System;
using System.Collections.Generic;
using System.Windows;

using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.Toolbar.Search
{
    /// <summary>
    /// The search task is a background task only: it creates no controls on the toolbar.
    /// </summary>
    public partial class App
    {
        public override FrameworkElement CreateControl(ControlType type, Dictionary<string, string> data, Guid componentId, int id)
        {
            return null;
        }

        public override void DestroyControls()
        {
        }
    }
}
