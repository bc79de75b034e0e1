using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.AppManager
{
    /// <summary>
    /// Helpers of the application manager: the manifests in the store, folder clean-up, the
    /// config links of the installed applications and tracing of failures.
    /// </summary>
    internal static class Utilities
    {
        /// <summary>
        /// The application manager's folder in the store; also its trace name.
        /// </summary>
        internal const string AppManagerHeader = "AppManager";

        /// <summary>
        /// The folder of the installed application files.
        /// </summary>
        internal const string ApplicationsFolder = "Applications\\";

        private const string ClientManifestPath = AppManagerHeader + "\\CM.xml";
        private const string ServerManifestPath = AppManagerHeader + "\\SM.xml";
        private const string DistribConfigName = "DistribConfig";
        private const string InstanceConfigName = "InstanceXML";

        /// <summary>
        /// Deletes a store folder with everything in it; a missing folder is left as it is.
        /// </summary>
        internal static void DeleteDirectory(string directory)
        {
            directory = directory.TrimEnd('\\', '/');
            if (App.PlatformStorage.DirectoryExists(directory))
            {
                foreach (string dir in App.PlatformStorage.GetDirectoryNames(directory + "\\*"))
                {
                    DeleteDirectory(directory + "\\" + dir);
                }

                foreach (string file in App.PlatformStorage.GetFileNames(directory + "\\*"))
                {
                    App.PlatformStorage.DeleteFile(directory + "\\" + file);
                }

                App.PlatformStorage.DeleteDirectory(directory);
            }
        }

        internal static void TraceException(Exception ex)
        {
            Tracing.Instance.LogTrace(Tracing.TraceError, AppManagerHeader, "Failure: Type = " + ex.GetType() + "; Message = " + ex.Message + "; Stack = " + ex.StackTrace);
        }

        /// <summary>
        /// Opens the client manifest (AppManager\CM.xml) for reading and rewriting.
        /// </summary>
        internal static PlatformStorageFileStream GetClientStream(PlatformStorageFile storage)
        {
            return storage.OpenFile(ClientManifestPath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
        }

        /// <summary>
        /// Opens the server manifest extracted from the downloaded manifest cab (AppManager\SM.xml).
        /// </summary>
        internal static PlatformStorageFileStream GetServerStream(PlatformStorageFile storage)
        {
            return storage.OpenFile(ServerManifestPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        internal static ClientDataParser ParseClientManifest(Dictionary<string, ClientData> clientDataDict, Stream stream)
        {
            ClientDataParser parser = new ClientDataParser(stream);
            parser.PopulateClientDataStructure(clientDataDict);
            return parser;
        }

        internal static void ParseServerManifest(Dictionary<string, AppData> appDataDict, Stream stream, out XMLDataParser parser)
        {
            parser = new XMLDataParser(stream);
            parser.PopulateServerDataStructure(appDataDict);
        }

        /// <summary>
        /// Replaces the content of the client manifest stream with the parser's document.
        /// </summary>
        internal static void WriteToClientSettings(ClientDataParser parser, PlatformStorageFileStream stream)
        {
            stream.SetLength(0);
            stream.Seek(0, SeekOrigin.Begin);
            parser.XmlData.Save(stream);
            stream.Flush();
        }

        /// <summary>
        /// Publishes the config links of the installed applications where SystemInformation reads
        /// them: an application's distrib config under its own path, the instance config once.
        /// </summary>
        internal static void UpdateConfigLinks(IEnumerable<ClientData> clients)
        {
            foreach (ClientData client in clients)
            {
                if (!string.IsNullOrEmpty(client.DistribXml))
                {
                    App.SysInfo.WriteAppIsolated(client.Path + DistribConfigName, client.DistribXml);
                }

                if (!string.IsNullOrEmpty(client.InstanceXml))
                {
                    App.SysInfo.WriteAppIsolated(InstanceConfigName, client.InstanceXml);
                }
            }
        }

        internal static PlatformUpdateType ParsePlatformUpdateType(string updateType)
        {
            return (PlatformUpdateType)Enum.Parse(typeof(PlatformUpdateType), updateType, true);
        }
    }
}
