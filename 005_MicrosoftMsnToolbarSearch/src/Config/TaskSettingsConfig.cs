/*
 * Collects task names with their enabled flags from each settings layer into one dictionary, where
 * a later layer replaces an earlier entry of the same name.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.Msn.Toolbar.Search.Config
{
    /// <summary>
    /// Which background tasks run: &lt;TaskSettings&gt;&lt;Task name=".." enable=".."/&gt;...&lt;/TaskSettings&gt;.
    /// </summary>
    internal class TaskSettingsConfig
    {
        private readonly Dictionary<string, bool> taskList = new Dictionary<string, bool>();

        internal IDictionary<string, bool> TaskList
        {
            get { return this.taskList; }
        }

        internal void Update(XElement element)
        {
            if (element != null)
            {
                foreach (XElement task in element.Elements("Task"))
                {
                    // A missing enable attribute makes the bool cast throw, and a missing name
                    // gives a null key, which the dictionary rejects.
                    this.taskList[(string)task.Attribute("name")] = (bool)task.Attribute("enable");
                }
            }
        }
    }
}
