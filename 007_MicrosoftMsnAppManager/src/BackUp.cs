namespace Microsoft.Msn.AppManager
{
    /// <summary>
    /// Keeps a copy of what is installed (the applications folder and the client manifest) before
    /// an update prepares the platform relaunch.
    /// </summary>
    internal static class BackUp
    {
        private const string BackUpFolder = Utilities.AppManagerHeader + "\\BackUp\\";

        internal static void PerformBackUp(AppManager appManager)
        {
            Utilities.DeleteDirectory(BackUpFolder);
            App.AppSDK.CopyFolder(Utilities.ApplicationsFolder, BackUpFolder + Utilities.ApplicationsFolder);
            App.AppSDK.CopyFile(Utilities.AppManagerHeader + "\\CM.xml", BackUpFolder + "CM.xml");
        }
    }
}
