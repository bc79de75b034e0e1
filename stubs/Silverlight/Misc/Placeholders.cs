// Plain stand-in for the Silverlight runtime: namespaces the code imports but takes no member from (one type each).
namespace System.Windows.Ink
{
    public sealed class Stroke : DependencyObject
    {
        public Stroke()
        {
        }
    }
}

namespace System.Net.Browser
{
    public static class WebRequestCreator
    {
    }
}

namespace System.Runtime.InteropServices.Automation
{
    public static class AutomationFactory
    {
    }
}
