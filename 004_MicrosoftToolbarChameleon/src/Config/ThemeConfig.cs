namespace Microsoft.Toolbar.Chameleon.Config
{
    using System.Xml.Linq;

    /// <summary>
    /// One background theme of Settings.xml: &lt;Theme Id Code Display LeftBack LeftFront RightBack RightFront/&gt;,
    /// the four image file names under Images/ of the resources. A later settings layer may give only some attributes.
    /// </summary>
    public class ThemeConfig
    {
        private ThemeConfig()
        {
        }

        internal string Id { get; private set; }

        internal string Code { get; private set; }

        internal string Display { get; private set; }

        internal string LeftBack { get; private set; }

        internal string LeftFront { get; private set; }

        internal string RightBack { get; private set; }

        internal string RightFront { get; private set; }

        /// <summary>
        /// The theme of element e; what e does not give is taken from earlier (the same Id of an earlier layer).
        /// </summary>
        internal static ThemeConfig Create(XElement e, ThemeConfig earlier)
        {
            ThemeConfig b = earlier ?? new ThemeConfig();
            return new ThemeConfig
            {
                Id = (string)e.Attribute("Id"),
                Code = (string)e.Attribute("Code") ?? b.Code,
                Display = (string)e.Attribute("Display") ?? b.Display,
                LeftBack = (string)e.Attribute("LeftBack") ?? b.LeftBack,
                LeftFront = (string)e.Attribute("LeftFront") ?? b.LeftFront,
                RightBack = (string)e.Attribute("RightBack") ?? b.RightBack,
                RightFront = (string)e.Attribute("RightFront") ?? b.RightFront,
            };
        }
    }
}
