using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Browser;

namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// Provides static methods that assist with producing Url data according to Search
    /// Box needs.
    /// </summary>
    public static partial class Utilities
    {
        #region InsertionSort

        /// <summary>
        /// This method takes in an unsorted list and sorts it.
        /// Insertion sort complexity:
        /// Best case (sorted list) : O(n)
        /// Worst case (reverse sorted) : O(n*n)
        /// Since our list count is generally not very huge (under 100), even an insertion sort can be performed
        /// very quickly. Better sort algorithms such as Quick sort used by Array.Sort implicitly might not work
        /// better here because of system calls (System.Collections.Generic.Comparer.Compare etc) that 
        /// might take away time or might incur recursion cost.
        /// </summary>
        /// <param name="list"></param>
        public static void InsertionSort<T>(this List<T> list) where T : IComparable
        {            
            for (int j = 1; j < list.Count; j++)
            {
                T key = list[j];
                int i = j - 1;
                // The strict < keeps equal items in their original order, so the sort is stable.
                while (i >= 0 && key.CompareTo(list[i]) < 0)
                {
                    list[i + 1] = list[i];
                    i--;
                }
                // Places the key after the last element not greater than it, or at index 0.
                list[i + 1] = key;
            }
        }

        #endregion
    }

    public static partial class Utilities
    {
        #region SetUrlTestHook

        /// <summary>
        /// Land methods to set the URL.  This is in
        /// a Debug/Test only public class to reduce
        /// exposure of "test-only" methods on the
        /// shipping toolbar.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="url"></param>
        [Conditional("TEST"), Conditional("DEBUG")]
        public static void SetUrlTestHook(DependencyObject obj, string url)
        {
            AutomationProperties.SetHelpText(obj, url);
        }

        /// <summary>
        /// Land methods to set the URL.  This is in
        /// a Debug/Test only public class to reduce
        /// exposure of "test-only" methods on the
        /// shipping toolbar.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="url"></param>
        [Conditional("DEBUG"), Conditional("TEST")]
        public static void SetUrlTestHook(DependencyObject obj, Uri url)
        {
            // A null url leaves the help text unchanged.
            if (null != url)
                AutomationProperties.SetHelpText(obj, url.ToString());
        }

        #endregion
    }
}
