/*
 * An exception that carries the name of a settings file that could not be read, plus a separate
 * settable exception holding the cause, since the constructor leaves the message and inner
 * exception at their defaults.
 */
using System;

namespace Microsoft.Msn.Toolbar.Search
{
    public class SettingsReadException : Exception
    {
        private string fileName;
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        private Exception detailedException;
        public Exception DetailedException
        {
            get { return detailedException; }
            set { detailedException = value; }
        }

        public SettingsReadException(string fileName)
            :base()
        {
            this.fileName = fileName;
        }
    }
}
