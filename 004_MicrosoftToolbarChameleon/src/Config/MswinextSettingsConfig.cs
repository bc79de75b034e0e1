namespace Microsoft.Toolbar.Chameleon.Config
{
    using System.Xml.Linq;

    /// <summary>
    /// &lt;MswinextSettings EnableRestart="n"/&gt;: the value the shell writes to the shared registry
    /// (Mswinext\EnableRestart) after its resources load. 0 unless a layer sets it.
    /// </summary>
    public class MswinextSettingsConfig
    {
        private int enableRestart;

        internal int EnableRestart
        {
            get { return this.enableRestart; }
        }

        internal void Update(XElement settingsElement)
        {
            XElement mswinextSettings = settingsElement.Element("MswinextSettings");
            if (mswinextSettings != null && mswinextSettings.Attribute("EnableRestart") != null)
            {
                this.enableRestart = (int)mswinextSettings.Attribute("EnableRestart");
            }
        }
    }
}
