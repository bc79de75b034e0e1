// Part of the plain stand-in for the native toolbar program: the datastore over the profile folder.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NativeToolbar
{
    /// <summary>
    /// The store the platform's PlatformStorageFile talks to. Paths are store-relative with backslashes; empty
    /// segments (a leading or doubled backslash) are dropped, so "\AppManager\CM.xml" and "AppManager\CM.xml"
    /// name the same file of the profile folder.
    /// </summary>
    public sealed class Datastore : NativeObject
    {
        private readonly string root;

        public Datastore(string root)
        {
            this.root = root;
        }

        /// <summary>The profile path of a store path.</summary>
        public string Map(string path)
        {
            string[] segments = (path ?? string.Empty).Split('\\', '/').Where(s => s.Length > 0 && s != ".").ToArray();
            if (segments.Contains(".."))
            {
                throw new InvalidOperationException("Path leaves the store: " + path);
            }
            return Path.Combine(new[] { root }.Concat(segments).ToArray());
        }

        public void CreateStorage() => Directory.CreateDirectory(root);

        public bool CreateDirectory(string path)
        {
            string full = Map(path);
            if (File.Exists(full))
            {
                return false;
            }
            Directory.CreateDirectory(full);
            return true;
        }

        public NativeFileStream CreateFile(string path) => OpenFile(path, (int)FileMode.Create, (int)FileAccess.ReadWrite, 0);

        public bool DeleteDirectory(string path)
        {
            string full = Map(path);
            if (!Directory.Exists(full) || Directory.EnumerateFileSystemEntries(full).Any())
            {
                return false;
            }
            Directory.Delete(full);
            return true;
        }

        /// <summary>A file that is not there counts as deleted; false when a folder stands at that path.</summary>
        public bool DeleteFile(string path)
        {
            string full = Map(path);
            if (!File.Exists(full))
            {
                return !Directory.Exists(full);
            }
            File.Delete(full);
            return true;
        }

        public bool DirectoryExists(string path) => Directory.Exists(Map(path));

        public bool FileExists(string path) => File.Exists(Map(path));

        public void GetDirectoryNames(string pattern, string[] names) => List(pattern, names, true);

        public void GetFileNames(string pattern, string[] names) => List(pattern, names, false);

        /// <summary>mode 1-6 are FileMode CreateNew..Append, access 1-3 FileAccess Read..ReadWrite; null when it fails.</summary>
        public NativeFileStream OpenFile(string path, int mode, int access, int share)
        {
            FileMode fileMode = (FileMode)mode;
            FileAccess fileAccess = (FileAccess)access;
            try
            {
                // Instances share the store the way processes share files: open streams never lock others out.
                FileStream stream = new FileStream(Map(path), fileMode == FileMode.Append ? FileMode.OpenOrCreate : fileMode, fileAccess, FileShare.ReadWrite | FileShare.Delete);
                if (fileMode == FileMode.Append)
                {
                    stream.Seek(0, SeekOrigin.End);
                }
                return new NativeFileStream(stream);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists the bare names in a folder into names, null after the last. Patterns: "dir\." or "dir" (all
        /// children of dir) and "dir\*.xml" (children matching the wildcard).
        /// </summary>
        private void List(string pattern, string[] names, bool directories)
        {
            int cut = Math.Max(pattern.LastIndexOf('\\'), pattern.LastIndexOf('/'));
            string last = pattern.Substring(cut + 1);
            string folder = Map(pattern);
            string wildcard = "*";
            if (last == "." || last.IndexOfAny(new[] { '*', '?' }) >= 0 || !Directory.Exists(folder))
            {
                folder = Map(cut < 0 ? string.Empty : pattern.Substring(0, cut));
                wildcard = last == "." || last.Length == 0 ? "*" : last;
            }
            string[] found = !Directory.Exists(folder) ? new string[0] : (directories
                ? Directory.GetDirectories(folder, wildcard) : Directory.GetFiles(folder, wildcard)).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            int count = Math.Min(found.Length, names.Length);
            Array.Copy(found, names, count);
            if (count < names.Length)
            {
                names[count] = null;
            }
        }
    }

    /// <summary>The native file stream: lengths and positions as decimal strings, data as base64.</summary>
    public sealed class NativeFileStream : NativeObject
    {
        private readonly FileStream stream;

        public NativeFileStream(FileStream stream)
        {
            this.stream = stream;
        }

        public string GetLength() => stream.Length.ToString(CultureInfo.InvariantCulture);

        public string Seek(long offset, int origin) => stream.Seek(offset, (SeekOrigin)origin).ToString(CultureInfo.InvariantCulture);

        public string Read(int count)
        {
            byte[] buffer = new byte[count];
            int read = stream.Read(buffer, 0, count);
            return System.Convert.ToBase64String(buffer, 0, read);
        }

        public void Write(string base64)
        {
            byte[] data = System.Convert.FromBase64String(base64);
            stream.Write(data, 0, data.Length);
        }

        public void SetSize(long size) => stream.SetLength(size);

        public void Commit(int flags) => stream.Flush();

        public void Close() => stream.Dispose();
    }
}
