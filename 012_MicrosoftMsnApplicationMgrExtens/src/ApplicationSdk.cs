/*
 * Wraps a script-exposed native application manager so managed code can verify package
 * certificates, extract CAB archives, copy files and folders, trigger application updates and read
 * the default browser language. The constructor fetches the file system, utilities and downloader
 * objects from the native SDK once and keeps them. Each later call forwards a named method to one
 * of these objects and turns a false result into an exception.
 */
using System;
using System.Windows.Browser;
using System.IO;
namespace Microsoft.Msn.ApplicationMgrExtension {
    

    /// <summary>
    /// SDK for Application Manager Native Extension
    /// 
    /// How to use:
    /// 1) Create an object of this SDK type and pass it the app manager SDK
    ///    created by the Native App
    /// 2) Use the functions called to Verify, Update, Extract, and Copy Files
    /// 3) Dispose of the SDK object
    /// </summary>

    [ScriptableType]
    public class ApplicationSdk : IDisposable {
        /// <summary>
        /// These names are passed to ScriptObject.Invoke, so they must match the methods the native
        /// objects expose.
        /// </summary>
        const string UpdateApps = "TriggerApplicationUpdate";
        const string VerifyString = "VerifyPackageCert";
        const string ExtractString = "Extract";
        const string CopyFileString = "CopyFile";
        const string CopyFolderString = "CopyFolder";
        const string GetDefaultBrowserLanguageString = "GetDefaultBrowserLanguage";

        ScriptObject nativeAppSdk;
        ScriptObject nativeDownloadManager;
        ScriptObject appFileManager;
        ScriptObject nativeUtils;

        public ApplicationSdk(ScriptObject customSdk) {
            nativeAppSdk = customSdk;
            appFileManager  = (ScriptObject)customSdk.Invoke("GetFileSystem");
            nativeUtils = (ScriptObject)customSdk.Invoke("GetAppMgrUtils");
            nativeDownloadManager = (ScriptObject)customSdk.Invoke("GetDownloader");
            // The wrapper cannot work without all three helper objects, so construction stops here
            // rather than failing on a later call.
            if (nativeDownloadManager == null || appFileManager == null ||
                nativeUtils == null) {
                throw new System.ObjectDisposedException("Calls to Native App extention failed");
            }
        }

        /// <summary>
        /// Only nativeAppSdk is cleared. After disposal UpdateApplications throws
        /// NullReferenceException, while the other methods keep using the helper references they
        /// still hold.
        /// </summary>
        public void Dispose() {
            nativeAppSdk = null;
            GC.SuppressFinalize(this);
        }

        public void Verify(string strPackageUrl) {
            // The returned value is unboxed to bool, so a non-boolean result throws
            // InvalidCastException. A false result becomes SignatureException.
            if ((bool)nativeDownloadManager.Invoke(VerifyString, strPackageUrl) == false) {
                throw new SignatureException();
            }
        }

        public void UpdateApplications() {
            nativeAppSdk.Invoke(UpdateApps);
        }

        public void ExtractCAB(string strCabPath, string strExtractTo) {
            if((bool)nativeDownloadManager.Invoke(ExtractString, strCabPath, strExtractTo)==false) {
                throw new ExtractFailedException();
            }
        }
        
        public void CopyFile(string srcPath,string destPath) {
            if((bool)appFileManager.Invoke(CopyFileString, srcPath, destPath)==false) {
                throw new System.IO.IOException();
            }
        }

	public void CopyFolder(string srcPath, string destPath) {
            if((bool)appFileManager.Invoke(CopyFolderString, srcPath, destPath)==false) {
                throw new System.IO.IOException();
            }
        }

	public string GetDefaultBrowserLanguage() {
            // The native result is cast to string, so a null result passes through as null.
            return (string)nativeUtils.Invoke(GetDefaultBrowserLanguageString);
        }
    }

    /// <summary>
    /// Both exceptions have internal constructors, so only this assembly can raise them.
    /// </summary>
    public class ExtractFailedException : System.Exception {
        internal ExtractFailedException() { }
    }
    public class SignatureException : System.Exception {
        internal SignatureException() { }
    }
}
