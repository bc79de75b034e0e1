using System.Windows.Controls;
using System.Windows;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// Exposes the protected GetTemplateChild so code outside the control can reach named template
    /// parts.
    /// </summary>
    public class CustomComboBox : ComboBox
    {
        /// <summary>
        /// Used for external class to access to the protected method.
        /// </summary>
        /// <param name="childName"></param>
        /// <returns></returns>
        public DependencyObject GetTemplateChildOverride(string childName)
        {
            // Returns null until the template has been applied or when no part has this name.
            return GetTemplateChild(childName);
        }
    }
}
