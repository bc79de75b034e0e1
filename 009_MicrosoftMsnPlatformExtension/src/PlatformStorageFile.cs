// ==++==
//
// File: Microsoft.Msn.PlatformExtension.PlatformStorageFile.cs
// Description: The Storage class deals with directory/file creating/destroying
// and finding out their existance. It also has a method to providie a Stream
// Object for a specified file
// ==--==
namespace Microsoft.Msn.PlatformExtension
{
    using System;
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Windows.Browser;
    
    #region Overview
    /// <summary>
    /// The Storage class deals with directory/file creating/destroying
    /// and finding out their existance. 
    /// It also has a method to provide a Stream Object for a specified file.
    /// </summary>
    /// <remarks>
    /// This class is called from the JavaScript, so any 
    /// changes in this class should also propagate to the JavaScript 
    /// interface defined for this class in the Script Wrapper
    /// </remarks>
    #endregion    
    [global::System.CLSCompliant(false)]
    public sealed class PlatformStorageFile : PlatformStorageCore
    {
        /// <summary>
        /// A component whose data name equals this value keeps RootPath unset and so works at the
        /// root of the store rather than in a per-application folder.
        /// </summary>
        internal const String AppManager = "AppManager";
        /// <summary>
        /// The prefix of every per-application root. For example, with cdata.Path "Foo" the root
        /// becomes "IsolatedStorage\Foo\".
        /// </summary>
        private const String ApplicationPath = "IsolatedStorage\\";
        private const String CreateStorage = "CreateStorage";
        private const String CreateDir = "CreateDirectory";
        private const String CreateDirError = "Failed on CreateDirectory: ";
        private const String CreateFil = "CreateFile";
        private const String CreateFileError = "Failed on CreateFile: ";
        private const String DeleteDir = "DeleteDirectory";
        private const String NotAbleDeleteError = "Not able to delete: ";
        private const String GetDirNames = "GetDirectoryNames";
        private const String GetFilNames = "GetFileNames";
        private const String FilExists = "FileExists";
        private const String OpenFileError = "Failed on open file: ";
        private const String OpenFil = "OpenFile";
        private const String InvalidFileModeError = "Invalid FileMode: ";
        private const String FileName = "File Name: ";
        private const String DirExists = "DirectoryExists";
        private const String DelFile = "DeleteFile";
        /// <summary>
        /// Every relative path below is simply appended to RootPath, so RootPath must end with this
        /// separator.
        /// </summary>
        private const String BackSlash = "\\";
        private Guid componentId;

        #region Constructors

        #region Overview
        /// <summary>
        /// This Constructor is just storing the logical root for the 
        /// Namespace passed. PlatformApplicationBase is fetching the
        /// logical root from the shared store.
        /// </summary>
        /// <param name="componentId">The String may be: Chameleon, Highlander</param>
        #endregion
        public PlatformStorageFile(Guid componentId)
            : base(PlatformApplicationBase.Platform)
        {
            // Get the Data and Set the Root Path
            ClientData cdata = PlatformApplicationBase.Current.GetComponentData(componentId);
            // String comparison is ordinal and case-sensitive here, so "appmanager" would still
            // get a per-application root.
            if (AppManager != cdata.Name)
            {
                // The trailing separator is required because every method joins RootPath and the
                // relative name with plain concatenation.
                this.RootPath = ApplicationPath + cdata.Path + "\\";
            }
            // For the AppManager branch RootPath keeps whatever the base constructor left in it.
            // The ScriptObject constructor never sets componentId, so ComponentId returns
            // Guid.Empty for those instances.
            this.componentId = componentId;
        }

        #region Overview
        /// <summary>
        /// This Constructor is just storing the logical root for the 
        /// Namespace passed. PlatformApplicationBase is fetching the
        /// logical root from the shared store.
        /// </summary>
        /// <param name="sdk">The String may be: Chameleon, Highlander</param>
        #endregion
        public PlatformStorageFile(ScriptObject sdk)
            : base(sdk)
        {
        }
        #endregion

        /// <summary>
        /// Property to get the ComponentId
        /// </summary>
        public Guid ComponentId
        {
            get
            {
                return this.componentId;
            }
        }

        /// <summary>
        /// Property to set the RootFolderPath
        /// </summary>
        internal String RootFolderPath
        {
            set
            {
                // The setter normalises the value so that callers may pass the root path with or
                // without a trailing backslash. A null value throws here.
                if (!value.EndsWith(PlatformStorageFile.BackSlash, StringComparison.OrdinalIgnoreCase))
                {
                    value += PlatformStorageFile.BackSlash;
                }
                this.RootPath = value;
            }
        }

        /// <summary>
        ///  We do not have any implementation for this method because this
        ///  is already implemented in our Core SDK 
        /// </summary>
        /// <returns>This method does not return anything</returns>
        public static PlatformStorageFile GetUserStoreForApplication()
        {
            // Always throws. Stores are only obtained through the constructors.
            throw new MethodAccessException();
        }

        /// <summary>
        /// We do not have any implementation for this method because this
        /// is already implemented in our Core SDK.
        /// </summary>
        /// <returns>This method does not return anything</returns>
        public static PlatformStorageFile GetUserStoreForSite()
        {
            throw new MethodAccessException();
        }

        /// <summary>
        /// 1. This function creates a Storage in IE's isolated storage.
        /// 2. Creates the Root for the application passed as the parameter in 
        /// earlier method.
        /// </summary>
        public void Create()
        {
            // Assuming that it return true for now.
            this.DatastoreManager.Invoke(PlatformStorageFile.CreateStorage);
            // When there is no root, step two is skipped, because CreateDirectory(string.Empty)
            // would otherwise ask the host to create the store root itself.
            if (!string.IsNullOrEmpty(this.RootPath))
            {
                // An empty name creates RootPath itself, which makes the application root exist
                // before any file is written under it.
                CreateDirectory(string.Empty);
            }
        }

        #region Overview
        /// <summary>
        /// This function creates a directory in IE's isolated storage. The access rights and other attributes are set 
        /// to defaults.
        /// </summary>
        /// <param name="dir">The name of the directory</param>
        ///
        /// <exception cref="T:System.ArgumentNullException"> 
        /// If path is null.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IOException">
        /// If parent directories can't be created, if a file exists with the same path as the requested directory,
        /// or if some strings util function cannot determine the length of the input.
        /// </exception>
        /// 
        /// <exception cref="T:System.UnauthorizedAccessException">
        /// If the client doesn't have permission to create the directory.
        /// </exception>
        #endregion
        public void CreateDirectory(String dir)
        {
            // Null is rejected, but the empty string is allowed, since Create relies on it to make
            // the root.
            if (null == dir) throw new ArgumentNullException();

            dir = this.RootPath + dir;
            // The host returns a script boolean. A false result, which includes a directory that
            // cannot be made, becomes an IOException that carries the full path.
            bool result = (bool)this.DatastoreManager.Invoke(PlatformStorageFile.CreateDir, dir);
            if (false == result) throw new IOException(CreateDirError + dir);
        }

        #region Overview
        /// <summary>
        /// Creates or overwrites a file in IsolatedStorage using the access check and file close node.
        /// </summary>
        /// <param name="path">The file path relative to isolated storage root</param>
        /// <returns>A PlatformStorageFileStream opened in read/write mode.</returns> 
        /// <exception cref="T:System.IO.IOException">
        /// If the assembly cannot write to the specified file.  Possibly because the file exists and can't be overwritten.
        /// </exception>
        #endregion
        public PlatformStorageFileStream CreateFile(String path)
        {
            // An empty path throws ArgumentNullException, matching the other members. A null path
            // throws NullReferenceException on the Length access instead.
            if (path.Length == 0) throw new ArgumentNullException();

            path = this.RootPath + path;
            // A null script object from the host means the create failed. The returned stream is
            // always ReadWrite.
            ScriptObject jFile = (ScriptObject)this.DatastoreManager.Invoke(PlatformStorageFile.CreateFil, path);
            if (null != jFile)
            {
                return new PlatformStorageFileStream(jFile, FileAccess.ReadWrite);
            }
            throw new IOException(CreateFileError + path);
        }

        #region Overview
        /// <summary>
        /// This function is resposible for deleting a directory. The Ability
        /// to delete a directory is contingent on the security policy as well
        /// as access rights.
        /// </summary>
        /// <param name="dir">The name of the directory</param>
        ///
        /// <exception cref="T:System.ArgumentNullException"> 
        /// If dir is null.
        /// </exception>
        /// 
        /// <exception cref="T:System.UnauthorizedAccessException">
        /// If the client doesn't have permission to delete the directory.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IOException">
        /// If the directory is not empty, or if some Strings utility is unable to determine the string length.
        /// </exception>
        #endregion
        public void DeleteDirectory(String dir)
        {
            // An empty name is rejected here because an empty name would address the application
            // root.
            if (dir.Length == 0) throw new ArgumentNullException();

            // Deleting a directory that does not exist does nothing. DirectoryExists adds RootPath
            // itself, so dir must still be relative at this point and is only prefixed afterwards.
            if (DirectoryExists(dir))
            {
                dir = this.RootPath + dir;
                // A false result from the host, for example for a directory that is not empty,
                // raises an IOException.
                bool result = (bool)this.DatastoreManager.Invoke(PlatformStorageFile.DeleteDir, dir);
                if (false == result) throw new IOException(NotAbleDeleteError + dir);
            }
        }

        #region Overview
        /// <summary>
        /// This function is resposible for deleting a file. The Ability
        /// to delete a file is contingent on the security policy as well
        /// as access rights.
        /// </summary>
        /// <param name="file">The name of the file</param>
        ///
        /// <exception cref="T:System.ArgumentNullException"> 
        /// If name is null.
        /// </exception>
        /// 
        /// <exception cref="T:System.UnauthorizedAccessException">
        /// If the client doesn't have permission to create the directory.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IOException">
        /// If some Strings utility is unable to determine the string length.
        /// </exception>
        #endregion
        public void DeleteFile(String file)
        {
            // Unlike DeleteDirectory, there is no existence check, so a missing file reaches the
            // host and may come back false and throw.
            if (file.Length == 0) throw new ArgumentNullException();

            file = this.RootPath + file;
            bool bRet = (bool)this.DatastoreManager.Invoke(PlatformStorageFile.DelFile, file);
            if (false == bRet) throw new IOException(NotAbleDeleteError + file);
        }

        #region Overview
        /// <summary>
        /// DirectoryExists determines whether directory is present. The access rights
        /// and other attributes are set to defaults.
        /// </summary>
        /// <param name="path">The name of the directory</param>
        /// <returns>Returns true if the directory exists, false otherwise.</returns>
        ///
        /// <exception cref="T:System.UnauthorizedAccessException">
        /// If the client doesn't have permission to create the directory.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IOException">
        /// If some Strings utility is unable to determine the string length.
        /// </exception>
        #endregion
        public bool DirectoryExists(String path)
        {
            bool result = false;
            // Null or empty input returns false without calling the host, so these checks can
            // never reach the root itself.
            if (path != null && path.Length != 0)
            {
                path = this.RootPath + path;
                result = (bool)this.DatastoreManager.Invoke(PlatformStorageFile.DirExists, path);
            }
            return result;
        }

        #region Overview
        /// <summary>
        /// FileExists determines whether a file is present. The access rights
        /// and other attributes are set to defaults.
        /// </summary>
        /// <param name="path">The path to the file</param>
        /// <returns>Returns true if the file exists, false otherwise.</returns>
        ///
        /// <exception cref="T:System.UnauthorizedAccessException">
        /// If the client doesn't have permission to create the directory.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IOException">
        /// If some Strings utility is unable to determine the string length.
        /// </exception>
        #endregion
        public bool FileExists(String path)
        {
            bool result = false;
            if (path != null && path.Length != 0)
            {
                path = this.RootPath + path;
                result = (bool)this.DatastoreManager.Invoke(PlatformStorageFile.FilExists, path);
            }
            return result;
        }

        #region Overview
        /// <summary>
        /// GetDirectoryNames is used to get the names of the directories within the current directory in Isolated Storage.
        /// The current directory is set by default to the root directory of the isolated store.
        /// </summary>
        /// <returns>Returns the names of the directories.</returns>
        ///
        /// <exception cref="T:System.ArgumentException"> 
        /// If path is a zero-length string, contains only white space, or contains one or more invalid characters as 
        /// defined by the System.IO.IsolatedStorage.IsolatedStorageFile.PattermValid method, or if pattern is null.
        /// </exception>
        /// 
        /// <exception cref="T:System.ArgumentNullException">
        /// If path is null.
        /// </exception>
        /// 
        /// <exception cref="T:System.UnauthorizedAccessException">
        /// If the client doesn't have permission to create the directory.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IOException">
        /// If some Strings utility is unable to determine the string length.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IsolatedStorage.IsolatedStorageException">
        /// If the Isolated Store has been removed. -OR-
        /// If the Isolated Store has been isolated by User, Domain, and Assembly or by Domain and Assembly.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IsolatedStorage.IsolatedStorageException">
        /// If the Isolated Store has been disposed.
        /// </exception>
        #endregion
        public String[] GetDirectoryNames()
        {
            // The host fills this fixed array of 1024 slots, and the end of the list is the first
            // null slot. A completely full array would make the scan below run past the end with
            // IndexOutOfRangeException, so a listing has at most 1023 usable entries.
            String[] names = new String[1024];
            // RootPath + "." is the pattern for directories directly under the root. For the
            // AppManager case, where RootPath is empty, it is just ".".
            DatastoreManager.Invoke(PlatformStorageFile.GetDirNames, RootPath + ".", names);
            int index = 0;
            // This scan stops at the first null slot, so any name the host writes after a gap is
            // dropped.
            while (null != names[index])
            {
                index++;
            }

            // The result is copied into an exact-size array so that callers never see the padding
            // nulls.
            String[] returnStrs = new String[index];
            for (int count = 0; count < index; count++)
            {
                returnStrs[count] = names[count];
            }
            return returnStrs;

        }

        #region Overview
        /// <summary>
        /// GetDirectoryNames is used to get the names of the directories within the current directory in Isolated Storage.
        /// The current directory is set by default to the root directory of the isolated store.
        /// </summary>
        /// <param name="patterns">The search string, such as "Visual". This parameter can contain a combination of valid 
        /// literal and wildcard characters</param>
        /// <returns>Returns the names of the directories.</returns>
        ///
        /// <exception cref="T:System.ArgumentException"> 
        /// If path is a zero-length string, contains only white space, or contains one or more invalid characters as 
        /// defined by the System.IO.IsolatedStorage.IsolatedStorageFile.PattermValid method, or if pattern is null.
        /// </exception>
        /// 
        /// <exception cref="T:System.ArgumentNullException">
        /// If path is null.
        /// </exception>
        /// 
        /// <exception cref="T:System.UnauthorizedAccessException">
        /// If the client doesn't have permission to create the directory.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IOException">
        /// If some Strings utility is unable to determine the string length.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IsolatedStorage.IsolatedStorageException">
        /// If the Isolated Store has been removed. -OR-
        /// If the Isolated Store has been isolated by User, Domain, and Assembly or by Domain and Assembly.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IsolatedStorage.IsolatedStorageException">
        /// If the Isolated Store has been disposed.
        /// </exception>
        #endregion
        public String[] GetDirectoryNames(String pattern)
        {
            // A null pattern throws NullReferenceException here rather than ArgumentNullException.
            if (pattern.Length == 0) throw new ArgumentNullException();

            String[] names = new String[1024];
            // The pattern is appended to RootPath unchanged, so it may include subfolders and
            // wildcards relative to the application root.
            DatastoreManager.Invoke(PlatformStorageFile.GetDirNames, RootPath + pattern, names);
            int index = 0;
            while (null != names[index])
            {
                index++;
            }

            String[] returnStrs = new String[index];
            for (int count = 0; count < index; count++)
            {
                returnStrs[count] = names[count];
            }
            return returnStrs;
        }

        #region Overview
        /// <summary>
        /// Used to get the names of the files within the current directory in Isolated Storage.
        /// The current directory is set by default to the root directory of the isolated store.
        /// </summary>
        /// <param name="patterns">The search string, such as "Visual". This parameter can contain a combination of valid 
        /// literal and wildcard characters</param>
        /// <returns>Returns the names of the directories.</returns>
        ///
        /// <exception cref="T:System.ArgumentException"> 
        /// If path is a zero-length string, contains only white space, or contains one or more invalid characters as 
        /// defined by the System.IO.IsolatedStorage.IsolatedStorageFile.PattermValid method, or if pattern is null.
        /// </exception>
        /// 
        /// <exception cref="T:System.ArgumentNullException">
        /// If path is null.
        /// </exception>
        /// 
        /// <exception cref="T:System.UnauthorizedAccessException">
        /// If the client doesn't have permission to create the directory.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IOException">
        /// If some Strings utility is unable to determine the string length.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IsolatedStorage.IsolatedStorageException">
        /// If the Isolated Store has been removed. -OR-
        /// If the Isolated Store has been isolated by User, Domain, and Assembly or by Domain and Assembly.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IsolatedStorage.IsolatedStorageException">
        /// If the Isolated Store has been disposed.
        /// </exception>
        #endregion
        public String[] GetFileNames()
        {
            String[] names = new String[1024];
            // "*" makes this the unfiltered form of GetFileNames(pattern). The same 1024-slot,
            // null-terminated limit applies.
            DatastoreManager.Invoke(PlatformStorageFile.GetFilNames, RootPath + "*", names);

            int index = 0;
            while (null != names[index])
            {
                index++;
            }

            String[] returnStrs = new String[index];
            for (int count = 0; count < index; count++)
            {
                returnStrs[count] = names[count];
            }
            return returnStrs;
        }

        #region Overview
        /// <summary>
        /// Used to get the names of the files within the current directory in Isolated Storage.
        /// The current directory is set by default to the root directory of the isolated store.
        /// </summary>
        /// <param name="patterns">The search string, such as "Visual". This parameter can contain a combination of valid 
        /// literal and wildcard characters</param>
        /// <returns>Returns the names of the directories.</returns>
        ///
        /// <exception cref="T:System.ArgumentException"> 
        /// If path is a zero-length string, contains only white space, or contains one or more invalid characters as 
        /// defined by the System.IO.IsolatedStorage.IsolatedStorageFile.PattermValid method, or if pattern is null.
        /// </exception>
        /// 
        /// <exception cref="T:System.ArgumentNullException">
        /// If path is null.
        /// </exception>
        /// 
        /// <exception cref="T:System.UnauthorizedAccessException">
        /// If the client doesn't have permission to create the directory.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IOException">
        /// If some Strings utility is unable to determine the string length.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IsolatedStorage.IsolatedStorageException">
        /// If the Isolated Store has been removed. -OR-
        /// If the Isolated Store has been isolated by User, Domain, and Assembly or by Domain and Assembly.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IsolatedStorage.IsolatedStorageException">
        /// If the Isolated Store has been disposed.
        /// </exception>
        #endregion
        public String[] GetFileNames(String pattern)
        {
            if (pattern.Length == 0) throw new ArgumentNullException();

            String[] names = new String[1024];
            DatastoreManager.Invoke(PlatformStorageFile.GetFilNames, RootPath + pattern, names);

            int index = 0;
            while (null != names[index])
            {
                index++;
            }

            String[] returnStrs = new String[index];
            for (int count = 0; count < index; count++)
            {
                returnStrs[count] = names[count];
            }
            return returnStrs;
        }

        #region Overview
        /// <summary>
        /// Overloaded OpenFile method of IsolatedStorageFile
        /// </summary>
        /// <param name="path">The file path relative to isolated storage root</param>
        /// <param name="mode">One of the FileMode enumeration values that specifies whether a file is created if one does
        /// not exist, and determines whether the contents of existing files are retained or overwritten</param>
        /// <param name="access">A bitwise combination of the enumeration values that specifies whether a file is opened for 
        /// reading, writing, or both</param>
        /// <param name="share">A bitwise combination of the enumeration values that specifies whether the file will be
        /// shared with other programs</param>
        /// <returns>A FileStream object Stream will be returned by this method.</returns> 
        ///
        /// <exception cref="T:System.IO.FileNotFoundException">
        /// If FileMode is Truncate, Open or Append, but the specified file was not found in isolated storage.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IOException">
        /// If the assembly cannot write to the specified file.  Possibly because the file exists and can't be overwritten.
        /// </exception>
        ///
        /// <exception cref="T:System.ArgumentNullException">
        /// If any of the parameters were null
        /// </exception>
        #endregion
        public PlatformStorageFileStream OpenFile(String path, FileMode mode, FileAccess access, FileShare share)
        {
            bool error = false;

            if (path.Length == 0) throw new ArgumentNullException();

            path = this.RootPath + path;

            // If in Open mode and the File by the 'path' doesn't exist
            // throw FileNotFoundException as mentioned in the function doc.
            bool fileExists = false;
            // Only modes that need an existing file are checked first, so a missing file surfaces
            // as FileNotFoundException instead of a generic IOException from the host.
            if (mode == FileMode.Open || mode == FileMode.Truncate || mode == FileMode.Append)
            {
                fileExists = false;
                fileExists = (bool)DatastoreManager.Invoke(PlatformStorageFile.FilExists, path);
                if (!fileExists)
                {
                    throw new FileNotFoundException(PlatformStorageFile.FileName + path);
                }
            }

            // The host's argument order is path, mode code, access code, share code.
            object[] parameters = new object[4];
            parameters[0] = path;

            // The host codes 1 to 6 follow the FileMode enum order CreateNew through Append, so
            // they equal the enum values.
            switch (mode)
            {
                case FileMode.CreateNew:
                    parameters[1] = 1;
                    break;
                case FileMode.Create:
                    parameters[1] = 2;
                    break;
                case FileMode.Open:
                    parameters[1] = 3;
                    break;
                case FileMode.OpenOrCreate:
                    parameters[1] = 4;
                    break;
                case FileMode.Truncate:
                    parameters[1] = 5;
                    break;
                case FileMode.Append:
                    parameters[1] = 6;
                    break;
                // Any other value sets the error flag instead of throwing at once. All three
                // switches run before one shared throw.
                default:
                    error = true;
                    break;
            }

            // The access codes are 1, 2 and 3, the same numbers as the FileAccess flags.
            switch (access)
            {
                case FileAccess.Read:
                    parameters[2] = 1;
                    break;
                case FileAccess.Write:
                    parameters[2] = 2;
                    break;
                case FileAccess.ReadWrite:
                    parameters[2] = 3;
                    break;
                default:
                    error = true;
                    break;
            }

            // FileShare values that carry extra flags, such as Delete or Inheritable, fall to
            // default and are rejected.
            switch (share)
            {
                case FileShare.None:
                    parameters[3] = 0;
                    break;
                case FileShare.Read:
                    parameters[3] = 1;
                    break;
                case FileShare.Write:
                    parameters[3] = 2;
                    break;
                case FileShare.ReadWrite:
                    parameters[3] = 3;
                    break;
                default:
                    error = true;
                    break;
            }

            if (error)
            {
                // The message names only the mode, even when the access or share value was the
                // invalid one.
                throw new IOException(PlatformStorageFile.InvalidFileModeError + mode.ToString());
            }

            ScriptObject jFile = (ScriptObject)DatastoreManager.Invoke(PlatformStorageFile.OpenFil, parameters);
            if (null != jFile)
            {
                // The stream remembers the requested access, which is what CanRead and CanWrite
                // report. The host handle is not asked.
                return new PlatformStorageFileStream(jFile, access);
            }
            else
            {
                throw new IOException(PlatformStorageFile.OpenFileError + path);
            }
        }

        #region Overview
        /// <summary>
        /// Overloaded OpenFile method of IsolatedStorageFile
        /// </summary>
        /// <param name="path">The file path relative to isolated storage root</param>
        /// <param name="mode">One of the FileMode enumeration values that specifies whether a file is created if one does
        /// not exist, and determines whether the contents of existing files are retained or overwritten</param>
        /// <param name="access">A bitwise combination of the enumeration values that specifies whether a file is opened for
        /// reading, writing, or both</param>
        /// <returns>A FileStream object Stream will be returned by this method.</returns> 
        ///
        /// <exception cref="T:System.IO.FileNotFoundException">
        /// If FileMode is Truncate, Open or Append, but the specified file was not found in isolated storage.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IOException">
        /// If the assembly cannot write to the specified file.  Possibly because the file exists and can't be overwritten.
        /// </exception>
        ///
        /// <exception cref="T:System.ArgumentNullException">
        /// If any of the parameters were null
        /// </exception>
        #endregion
        public PlatformStorageFileStream OpenFile(String path, FileMode mode, FileAccess access)
        {
            if (path.Length == 0) throw new ArgumentNullException();

            // Defaults sharing to ReadWrite.
            PlatformStorageFileStream Stream = OpenFile(path, mode, access, FileShare.ReadWrite);
            return Stream;
        }

        #region Overview
        /// <summary>
        /// Overloaded OpenFile method of IsolatedStorageFile
        /// </summary>
        /// <param name="path">The file path relative to isolated storage root</param>
        /// <param name="mode">One of the FileMode enumeration values that specifies whether a file is created if one does
        /// not exist, and determines whether the contents of existing files are retained or overwritten</param>
        /// <returns>A FileStream object Stream will be returned by this method.</returns> 
        ///
        /// <exception cref="T:System.IO.FileNotFoundException">
        /// If FileMode is Truncate, Open or Append, but the specified file was not found in isolated storage.
        /// </exception>
        /// 
        /// <exception cref="T:System.IO.IOException">
        /// If the assembly cannot write to the specified file.  Possibly because the file exists and can't be overwritten.
        /// </exception>
        ///
        /// <exception cref="T:System.ArgumentNullException">
        /// If any of the parameters were null
        /// </exception>
        #endregion
        public PlatformStorageFileStream OpenFile(String path, FileMode mode)
        {
            if (path.Length == 0) throw new ArgumentNullException();

            // Defaults to ReadWrite access and ReadWrite sharing.
            PlatformStorageFileStream Stream = OpenFile(path, mode, FileAccess.ReadWrite, FileShare.ReadWrite);
            return Stream;
        }
    }
}
