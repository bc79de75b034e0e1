using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// Storage wrapper class over Isolated Store to abstract all interactions
    /// with the isolated store.
    /// </summary>
    [System.CLSCompliant(false)]
    public class Storage : IDisposable
    {
        /// <summary>
        /// This is the number of open attempts, not extra retries. Two IOExceptions in a row give
        /// up.
        /// </summary>
        private const int MaxRetryCount = 2;

        // Key used to save values that are not supposed to change during a version change.
        private readonly string versionIndependentStore = "VersionIndependent";

        /// <summary>
        /// Used both as the IV length and as the derived key length, so it must stay a valid AES
        /// size: 16 for the IV, and 16, 24 or 32 for the key.
        /// </summary>
        private readonly int keyLength = 16;

        private readonly string versionDependentStore;

        private PlatformStorageFile isostore;

        private Dispatcher dispatcher;

        private SystemInformation sysInfo = null;

        /// <summary>
        /// Initializes a new instance of the Storage class. This initializes the Storage class with
        /// a store file and the current calling assembly's version information so that the Store can be
        /// version dependent. This consructor will use the Dispatcher for the RootVisual
        /// of the application, which should be the Dispatcher for the UI thread.
        /// </summary>
        /// <param name="store">Reference to an object implementing the IIsolatedStorageFile interface</param>
        /// <exception cref="System.ArgumentNullException">Thrown when either storeFile is null.</exception>
        public Storage(PlatformStorageFile store)
            : this(store, ((Application)PlatformApplicationBase.Current).RootVisual.Dispatcher, new AssemblyName(Assembly.GetCallingAssembly().FullName).Version)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Storage class. This initializes the Storage class with
        /// a store file and the current calling assembly's version information so that the Store can be
        /// version dependent.
        /// </summary>
        /// <param name="store">Reference to an object implementing the IIsolatedStorageFile interface</param>
        /// <param name="dispatcher">Reference to the thread dispatcher since IS is a sync source.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when either store or dispatcher is null</exception>
        public Storage(PlatformStorageFile store, Dispatcher dispatcher)
            : this(store, dispatcher, new AssemblyName(Assembly.GetCallingAssembly().FullName).Version)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Storage class. This initializes the Storage class with
        /// a store file.
        /// </summary>
        /// <param name="store">Reference to an object implementing the IIsolatedStorageFile interface</param>
        /// <param name="dispatcher">Reference to the thread dispatcher since IS is a sync source.</param>
        /// <param name="version">Version of the calling assembly used for version differentiation on all key paths.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when either store, dispatcher or version is null</exception>
        public Storage(PlatformStorageFile store, Dispatcher dispatcher, Version version)
        {
            // Rejects any null argument with a parameterless ArgumentNullException, so the message
            // does not say which argument was null.
            if (store == null || dispatcher == null || version == null)
            {
                throw new ArgumentNullException();
            }

            this.dispatcher = dispatcher;
            this.isostore = store;

            // We need to ensure the store is created.
            this.isostore.Create();

            // Set the version dependent key path
            this.versionDependentStore = version.ToString();
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="Storage"/> class from being created.
        /// </summary>
        protected Storage()
        {
        }

        /// <summary>
        /// Gets or sets Dispatcher
        /// </summary>
        public Dispatcher Dispatcher
        {
            get { return this.dispatcher; }
            // Replacing the dispatcher changes which thread every later operation is marshalled
            // to. An operation already queued on the old dispatcher still completes there.
            set { this.dispatcher = value; }
        }

        /// <summary>
        /// Dispose all disposable objects contained within this class
        /// This method suppresses finalization of the object
        /// </summary>
        public void Dispose()
        {
            // SystemInformation is only created by the encrypted getter and setter, so it may be
            // null here.
            if (this.sysInfo != null)
            {
                this.sysInfo.Dispose();
                this.sysInfo = null;
            }

            // Disposes the store. After that, any further call fails, because isostore is null.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Read a String value from the store.
        /// </summary>
        /// <param name="keyPath">Relative path of the parent key for the String value</param>
        /// <param name="valueName">Key/Value pair for which to retrieve the String data</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not.</param>
        /// <returns>String value stored at the specified key path</returns>
        public virtual string GetStringValue(string keyPath, string valueName, bool versionIndependent)
        {
            StorageState state;
            string fileName = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore) + "\\" + keyPath + "\\" + valueName;
            string value = null;

            // Both parts must be non-empty, otherwise null is returned without touching storage.
            if (!string.IsNullOrEmpty(keyPath) && !string.IsNullOrEmpty(valueName))
            {
                using (EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "Storage.GetStringValue", keyPath + "\\" + valueName))
                {
                    state = new ReadState(fileName, typeof(string).FullName);

                    // Isolated storage work is done on the dispatcher thread. An off-thread caller
                    // queues the work and blocks on the state's event, which every Process method
                    // sets in its finally block. A caller already on that thread runs the work
                    // inline, because waiting on its own queue would never return.
                    if (!this.dispatcher.CheckAccess())
                    {
                        this.dispatcher.BeginInvoke(new Action<ReadState>(ProcessRead), state);
                        // This blocks until ProcessRead sets the event. ReadState is read only
                        // after that, so the value written on the dispatcher thread is visible
                        // here.
                        state.CompletedEvent.WaitOne();
                    }
                    else
                    {
                        this.ProcessRead(state as ReadState);
                    }

                    ReadState temp = state as ReadState;
                    if (temp.ReadStream != null)
                    {
                        // ProcessRead stores a string only when the file holds a BinaryWriter
                        // length-prefixed string. A missing or unreadable file leaves this null.
                        value = temp.ReadStream as string;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Read a String value from the store.
        /// </summary>
        /// <param name="keyPath">Relative path of the parent key for the String value</param>
        /// <param name="valueName">Key/Value pair for which to retrieve the String data</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        /// <returns>String value stored at the specified key path</returns>
        public virtual string GetDecryptedStringValue(string keyPath, string valueName, bool versionIndependent)
        {
            string decryptedString = string.Empty;

            if (!string.IsNullOrEmpty(keyPath) && !string.IsNullOrEmpty(valueName))
            {
                // The IV is kept beside the ciphertext under valueName + "_IV", written by
                // SetEncryptedStringValue. With no IV the value is treated as absent and the
                // result is an empty string, never null.
                string iv = this.GetStringValue(keyPath, valueName + "_IV", versionIndependent);

                // Read encrypted string from the isoStore
                if (!string.IsNullOrEmpty(iv))
                {
                    try
                    {
                        byte[] initializationVector = Convert.FromBase64String(iv);
                        // This one-byte placeholder is only used when sysInfo is null. Its nonzero
                        // length keeps the Length check below from skipping decryption.
                        byte[] keyHash = { 0x00 };

                        if (this.sysInfo == null)
                        {
                            // The SystemInformation instance is created lazily and shared with
                            // SetEncryptedStringValue. It is disposed in Dispose.
                            this.sysInfo = new SystemInformation(this.isostore.ComponentId);
                        }

                        if (this.sysInfo != null)
                        {
                            // The AES key is derived from sysInfo.UAC. A value encrypted under one
                            // UAC value will not decrypt once that value differs; decryption then
                            // throws CryptographicException and the method returns an empty
                            // string.
                            keyHash = this.GetHashkKey(this.sysInfo.UAC);
                        }

                        string encryptedString = this.GetStringValue(keyPath, valueName, versionIndependent);
                        if (!string.IsNullOrEmpty(encryptedString) && keyHash.Length > 0 && initializationVector.Length > 0)
                        {
                            // The stored text is base64 of the AES output, and the decrypted bytes
                            // are decoded as UTF-8 to match the encoding used in
                            // SetEncryptedStringValue.
                            decryptedString = new string(UTF8Encoding.UTF8.GetChars(DecryptData(keyHash, initializationVector, Convert.FromBase64String(encryptedString))));
                            // Trailing NUL characters are stripped from the decoded text before it
                            // is returned.
                            decryptedString = decryptedString.TrimEnd('\0');
                        }
                    }
                    catch (ArgumentException)
                    {
                    }
                    catch (FormatException)
                    {
                    }
                    catch (CryptographicException)
                    {
                    }
                }
            }

            return decryptedString;
        }

        /// <summary>
        /// Write a String value to the store.
        /// </summary>
        /// <param name="keyPath">Relative path of the parent key for the String value</param>
        /// <param name="valueName">Key/Value pair to identify where to store the String data</param>
        /// <param name="value">String to be stored</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        public virtual void SetStringValue(string keyPath, string valueName, string value, bool versionIndependent)
        {
            if (string.IsNullOrEmpty(keyPath))
            {
                throw new ArgumentNullException();
            }

            string storePath = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore) + "\\" + keyPath;

            this.SetStringValue(storePath, valueName, value);
        }

        /// <summary>
        /// Write an encrypted String value to the store
        /// </summary>
        /// <param name="keyPath">Relative path of the parent key for the String value</param>
        /// <param name="valueName">Key/Value pair to identify where to store the String data</param>
        /// <param name="value">String to be stored</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        public virtual void SetEncryptedStringValue(string keyPath, string valueName, string value, bool versionIndependent)
        {
            if (string.IsNullOrEmpty(keyPath))
            {
                throw new ArgumentNullException();
            }

            try
            {
                string encryptedString = string.Empty;
                string filePath = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore) + "\\" + keyPath;
                // A fresh random IV of keyLength (16) bytes is made on every write, so identical
                // plaintexts give different ciphertexts. The IV is stored before the ciphertext
                // under valueName + "_IV".
                byte[] initalizationVector = GenerateInitializationVector(this.keyLength);
                string iv = Convert.ToBase64String(initalizationVector);
                // This goes through the private overload, which takes a full store-relative path.
                // filePath already contains the version folder.
                this.SetStringValue(filePath, valueName + "_IV", iv);

                if (this.sysInfo == null)
                {
                    this.sysInfo = new SystemInformation(this.isostore.ComponentId);
                }

                if (this.sysInfo != null)
                {
                    // Prepare and generate the hash key.                       
                    byte[] keyHash = this.GetHashkKey(this.sysInfo.UAC);

                    // Encrypt the string using the hash key
                    byte[] byteStr = UTF8Encoding.UTF8.GetBytes(value);
                    // Result: AES ciphertext, base64-encoded so it can be stored through the
                    // string writer. Sixteen UTF-8 bytes of input become 32 bytes of ciphertext
                    // because of block padding.
                    encryptedString = Convert.ToBase64String(EncryptData(keyHash, initalizationVector, byteStr));
                }

                // Write encrypted string to the isoStore
                this.SetStringValue(filePath, valueName, encryptedString);
            }
            catch (ArgumentException)
            {
            }
            catch (CryptographicException)
            {
            }
        }

        /// <summary>
        /// Read a Double value from the store.
        /// </summary>
        /// <param name="keyPath">Relative path of the parent key for the Double value</param>
        /// <param name="valueName">Key/Value pair for which to retrieve the Double data</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        /// <returns>Double value stored at the specified key path.</returns>
        public double? GetDoubleValue(string keyPath, string valueName, bool versionIndependent)
        {
            StorageState state;
            string fileName = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore) + "\\" + keyPath + "\\" + valueName;
            double? value = null;

            // With ||, storage is read when either part is non-empty.
            if (!string.IsNullOrEmpty(keyPath) || !string.IsNullOrEmpty(valueName))
            {
                using (EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "Storage.GetDoubleValue", keyPath + "\\" + valueName))
                {
                    state = new ReadState(fileName, typeof(double).FullName);

                    if (!this.dispatcher.CheckAccess())
                    {
                        this.dispatcher.BeginInvoke(new Action<ReadState>(ProcessRead), state);
                        state.CompletedEvent.WaitOne();
                    }
                    else
                    {
                        this.ProcessRead(state as ReadState);
                    }

                    ReadState temp = state as ReadState;
                    if (temp.ReadStream != null)
                    {
                        // ReadStream holds a boxed double from ReadDouble, and the conversion only
                        // unboxes it. The file must have been written by SetDoubleValue: eight raw
                        // bytes, with no text or culture involved.
                        value = Convert.ToDouble(temp.ReadStream, CultureInfo.InvariantCulture);
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Write a Double value to the store.
        /// </summary>
        /// <param name="keyPath">Relative path of the parent key for the Double value</param>
        /// <param name="valueName">Key/Value pair to identify where to store the Double data</param>
        /// <param name="value">Double to be stored</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        public void SetDoubleValue(string keyPath, string valueName, double value, bool versionIndependent)
        {
            if (string.IsNullOrEmpty(keyPath) || string.IsNullOrEmpty(valueName))
            {
                throw new ArgumentNullException();
            }

            using (EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "Storage.SetDoubleValue", keyPath + "\\" + valueName + "[" + value + "]"))
            {
                // The trailing separator makes filePath the directory that ProcessWrite creates
                // before opening fileName inside it.
                string filePath = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore) + "\\" + keyPath + "\\";
                string fileName = filePath + valueName;

                // The value is boxed. ProcessWrite picks the encoding from the runtime type name,
                // so an int written here is stored as 4 bytes.
                StorageState state = new WriteState(fileName, filePath, value);

                if (!this.dispatcher.CheckAccess())
                {
                    this.dispatcher.BeginInvoke(new Action<WriteState>(ProcessWrite), state);
                    state.CompletedEvent.WaitOne();
                }
                else
                {
                    this.ProcessWrite(state as WriteState);
                }
            }
        }

        /// <summary>
        /// Read an Int32 value from the store.
        /// </summary>
        /// <param name="keyPath">Relative path of the parent key for the Int32 value</param>
        /// <param name="valueName">Key/Value pair for which to retrieve the Int32 data</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        /// <returns>Int32 value stored at the specified key path.</returns>
        public int? GetIntValue(string keyPath, string valueName, bool versionIndependent)
        {
            StorageState state;
            string fileName = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore) + "\\" + keyPath + "\\" + valueName;
            int? value = null;

            if (!string.IsNullOrEmpty(keyPath) || !string.IsNullOrEmpty(valueName))
            {
                using (EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "Storage.GetIntValue", keyPath + "\\" + valueName))
                {
                    state = new ReadState(fileName, typeof(int).FullName);

                    if (!this.dispatcher.CheckAccess())
                    {
                        this.dispatcher.BeginInvoke(new Action<ReadState>(ProcessRead), state);
                        state.CompletedEvent.WaitOne();
                    }
                    else
                    {
                        this.ProcessRead(state as ReadState);
                    }

                    ReadState temp = state as ReadState;
                    if (temp.ReadStream != null)
                    {
                        // Reading requires a file written as Int32. A 1-byte Boolean file throws
                        // EndOfStreamException inside ProcessRead, which is swallowed, and the
                        // getter returns null.
                        value = Convert.ToInt32(temp.ReadStream, CultureInfo.InvariantCulture);
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Write an Int32 value to the store.
        /// </summary>
        /// <param name="keyPath">Relative path of the parent key for the Int32 value</param>
        /// <param name="valueName">Key/Value pair to identify where to store the Int32 data</param>
        /// <param name="value">Int32 to be stored</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        public void SetIntValue(string keyPath, string valueName, int value, bool versionIndependent)
        {
            if (string.IsNullOrEmpty(keyPath) || string.IsNullOrEmpty(valueName))
            {
                throw new ArgumentNullException();
            }

            using (EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "Storage.SetIntValue", keyPath + "\\" + valueName + "[" + value + "]"))
            {
                string filePath = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore) + "\\" + keyPath + "\\";
                string fileName = filePath + valueName;

                StorageState state = new WriteState(fileName, filePath, value);

                if (!this.dispatcher.CheckAccess())
                {
                    this.dispatcher.BeginInvoke(new Action<WriteState>(ProcessWrite), state);
                    state.CompletedEvent.WaitOne();
                }
                else
                {
                    this.ProcessWrite(state as WriteState);
                }
            }
        }

        /// <summary>
        /// Read a UInt32 value from the store.
        /// </summary>
        /// <param name="keyPath">Relative path of the parent key for the UInt32 value</param>
        /// <param name="valueName">Key/Value pair for which to retrieve the UInt32 data</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        /// <returns>UInt32 value stored at the specified key path.</returns>
        public uint? GetUintValue(string keyPath, string valueName, bool versionIndependent)
        {
            StorageState state;
            string fileName = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore) + "\\" + keyPath + "\\" + valueName;
            uint? value = null;

            if (!string.IsNullOrEmpty(keyPath) || !string.IsNullOrEmpty(valueName))
            {
                using (EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "Storage.GetUIntValue", keyPath + "\\" + valueName))
                {
                    state = new ReadState(fileName, typeof(uint).FullName);

                    if (!this.dispatcher.CheckAccess())
                    {
                        this.dispatcher.BeginInvoke(new Action<ReadState>(ProcessRead), state);
                        state.CompletedEvent.WaitOne();
                    }
                    else
                    {
                        this.ProcessRead(state as ReadState);
                    }

                    ReadState temp = state as ReadState;
                    if (temp.ReadStream != null)
                    {
                        // A UInt32 and an Int32 both occupy 4 bytes, so each getter reads the
                        // other's file, reinterpreting the bits. For example, -1 stored as Int32
                        // reads back as 4294967295.
                        value = Convert.ToUInt32(temp.ReadStream, CultureInfo.InvariantCulture);
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Write a UInt32 value to the store.
        /// </summary>
        /// <param name="keyPath">Relative path of the parent key for the UInt32 value</param>
        /// <param name="valueName">Key/Value pair to identify where to store the UInt32 data</param>
        /// <param name="value">UInt32 to be stored</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        public void SetUintValue(string keyPath, string valueName, uint value, bool versionIndependent)
        {
            if (string.IsNullOrEmpty(keyPath) || string.IsNullOrEmpty(valueName))
            {
                throw new ArgumentNullException();
            }

            using (EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "Storage.SetUintValue", keyPath + "\\" + valueName + "[" + value + "]"))
            {
                string filePath = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore) + "\\" + keyPath + "\\";
                string fileName = filePath + valueName;

                StorageState state = new WriteState(fileName, filePath, value);

                if (!this.dispatcher.CheckAccess())
                {
                    this.dispatcher.BeginInvoke(new Action<WriteState>(ProcessWrite), state);
                    state.CompletedEvent.WaitOne();
                }
                else
                {
                    this.ProcessWrite(state as WriteState);
                }
            }
        }

        /// <summary>
        /// Read a Boolean value from the store.
        /// </summary>
        /// <param name="keyPath">Relative path of the parent key for the Boolean value</param>
        /// <param name="valueName">Key/Value pair for which to retrieve the Boolean data</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        /// <returns>Boolean value stored at the specified key path.</returns>
        public bool? GetBooleanValue(string keyPath, string valueName, bool versionIndependent)
        {
            StorageState state;
            string fileName = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore) + "\\" + keyPath + "\\" + valueName;
            bool? value = null;

            if (!string.IsNullOrEmpty(keyPath) || !string.IsNullOrEmpty(valueName))
            {
                using (EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "Storage.GetBoolValue", keyPath + "\\" + valueName))
                {
                    state = new ReadState(fileName, typeof(bool).FullName);

                    if (!this.dispatcher.CheckAccess())
                    {
                        this.dispatcher.BeginInvoke(new Action<ReadState>(ProcessRead), state);
                        state.CompletedEvent.WaitOne();
                    }
                    else
                    {
                        this.ProcessRead(state as ReadState);
                    }

                    ReadState temp = state as ReadState;
                    if (temp.ReadStream != null)
                    {
                        // The Boolean file holds a single byte.
                        value = Convert.ToBoolean(temp.ReadStream, CultureInfo.InvariantCulture);
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Write a Boolean value to the store.
        /// </summary>
        /// <param name="keyPath">Relative path of the parent key for the Boolean value</param>
        /// <param name="valueName">Key/Value pair to identify where to store the Boolean data</param>
        /// <param name="value">Boolean to be stored</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        public void SetBooleanValue(string keyPath, string valueName, bool value, bool versionIndependent)
        {
            if (string.IsNullOrEmpty(keyPath) || string.IsNullOrEmpty(valueName))
            {
                throw new ArgumentNullException();
            }

            using (EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "Storage.SetBooleanValue", keyPath + "\\" + valueName + "[" + value + "]"))
            {
                string filePath = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore) + "\\" + keyPath + "\\";
                string fileName = filePath + valueName;

                StorageState state = new WriteState(fileName, filePath, value);

                if (!this.dispatcher.CheckAccess())
                {
                    this.dispatcher.BeginInvoke(new Action<WriteState>(ProcessWrite), state);
                    state.CompletedEvent.WaitOne();
                }
                else
                {
                    this.ProcessWrite(state as WriteState);
                }
            }
        }

        /// <summary>
        /// Read a stream value from the store.
        /// </summary>
        /// <param name="fullPath">Full path to the file.</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not.</param>
        /// <returns>file contents.</returns>
        public string ReadTextFile(string fullPath, bool versionIndependent)
        {
            string value = null;

            using (EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "Storage.ReadTextFile", fullPath))
            {
                using (Stream stream = this.GetStreamValue(fullPath, versionIndependent))
                {
                    if (stream != null)
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            // Decodes with StreamReader's default UTF-8 detection. A file holding
                            // null or no data gives null.
                            value = reader.ReadToEnd();
                            reader.Close();
                        }

                        stream.Close();
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Read a stream value from the store.
        /// </summary>
        /// <param name="keyPath">Relative path of the parent key for the stream value.</param>
        /// <param name="valueName">Key/Value pair for which to retrieve the stream data.</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not.</param>
        /// <returns>Returns a stream to the file.</returns>
        public Stream GetStreamValue(string keyPath, string valueName, bool versionIndependent)
        {
            // Joins keyPath and valueName into one relative path for the overload below.
            return this.GetStreamValue(keyPath + "\\" + valueName, versionIndependent);
        }

        /// <summary>
        /// Read a stream value from the store.
        /// </summary>
        /// <param name="fullPath">Full path to the file.</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not.</param>
        /// <returns>Returns a stream to the file.</returns>
        public Stream GetStreamValue(string fullPath, bool versionIndependent)
        {
            Stream value = null;

            if (!string.IsNullOrEmpty(fullPath))
            {
                using (EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "Storage.GetStreamValue", fullPath))
                {
                    string fileName = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore) + "\\" + fullPath;
                    
                    StorageState state = new ReadState(fileName, typeof(Stream).FullName);

                    if (!this.dispatcher.CheckAccess())
                    {
                        this.dispatcher.BeginInvoke(new Action<ReadState>(ProcessRead), state);
                        state.CompletedEvent.WaitOne();
                    }
                    else
                    {
                        this.ProcessRead(state as ReadState);
                    }

                    ReadState temp = state as ReadState;
                    if (temp.ReadStream != null)
                    {
                        // The MemoryStream built by ProcessRead is handed to the caller positioned
                        // at 0. The caller owns and must dispose it.
                        value = temp.ReadStream as Stream;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Write a stream value to the store.
        /// </summary>
        /// <param name="keyPath">Relative path of the parent key for the stream value</param>
        /// <param name="valueName">Key/Value pair to identify where to store the stream data</param>
        /// <param name="value">Stream to be stored</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        public void SetStreamValue(string keyPath, string valueName, Stream value, bool versionIndependent)
        {
            // Unlike the other setters, an empty keyPath is allowed. The file is then written at
            // "<store>\\\\<valueName>".
            if (keyPath == null || string.IsNullOrEmpty(valueName) || value == null)
            {
                throw new ArgumentNullException();
            }

            using (EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "Storage.SetStreamValue", keyPath + "\\" + valueName))
            {
                string filePath = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore) + "\\" + keyPath + "\\";
                string fileName = filePath + valueName;

                // ProcessWrite copies the stream from its current position to its end, and
                // finishes by closing it.
                StorageState state = new WriteState(fileName, filePath, value);

                if (!this.dispatcher.CheckAccess())
                {
                    this.dispatcher.BeginInvoke(new Action<WriteState>(ProcessWrite), state);
                    state.CompletedEvent.WaitOne();
                }
                else
                {
                    this.ProcessWrite(state as WriteState);
                }
            }
        }

        /// <summary>
        /// Read an array of Strings value from the store.
        /// </summary>
        /// <param name="keyPath">Relative path of the parent key for the Strings value</param>
        /// <param name="valueName">Key/Value pair for which to retrieve the Strings data</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        /// <returns>String array value stored at the specified key path</returns>
        public List<string> GetMultiStringValue(string keyPath, string valueName, bool versionIndependent)
        {
            StorageState state;
            string fileName = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore) + "\\" + keyPath + "\\" + valueName;
            List<string> value = null;

            if (!string.IsNullOrEmpty(keyPath) || !string.IsNullOrEmpty(valueName))
            {
                using (EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "Storage.GetMultiStringValue", keyPath + "\\" + valueName))
                {
                    // No type is needed, since the list format is fixed: an Int32 count, then that
                    // many strings.
                    state = new ReadState(fileName);

                    if (!this.dispatcher.CheckAccess())
                    {
                        this.dispatcher.BeginInvoke(new Action<ReadState>(ProcessMultiStringRead), state);
                        state.CompletedEvent.WaitOne();
                    }
                    else
                    {
                        this.ProcessMultiStringRead(state as ReadState);
                    }

                    ReadState temp = state as ReadState;
                    if (temp.ReadStream != null)
                    {
                        value = temp.ReadStream as List<string>;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Write an String array value to the store.
        /// </summary>
        /// <param name="keyPath">Relative path of the parent key for the String array value</param>
        /// <param name="valueName">Key/Value pair to identify where to store the String array data</param>
        /// <param name="value">String array to be stored</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        public void SetMultiStringValue(string keyPath, string valueName, List<string> value, bool versionIndependent)
        {
            // An empty list is allowed and is stored as a count of 0 with no strings.
            if (string.IsNullOrEmpty(keyPath) || string.IsNullOrEmpty(valueName) || value == null)
            {
                throw new ArgumentNullException();
            }

            using (EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "Storage.SetMultiStringValue", keyPath + "\\" + valueName))
            {
                string filePath = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore) + "\\" + keyPath + "\\";
                string fileName = filePath + valueName;

                StorageState state = new WriteState(fileName, filePath, value);

                if (!this.dispatcher.CheckAccess())
                {
                    this.dispatcher.BeginInvoke(new Action<WriteState>(ProcessMultiStringWrite), state);
                    state.CompletedEvent.WaitOne();
                }
                else
                {
                    this.ProcessMultiStringWrite(state as WriteState);
                }
            }
        }

        /// <summary>
        /// Appends a String value to a Key/Value pair and returns the key count.
        /// </summary>
        /// <param name="keyPath">Relative path of the parent key for the Strings value</param>
        /// <param name="valueName">Key/Value pair to identify where to store the String.</param>
        /// <param name="value">String to be appended to the store</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        /// <returns>The number of keys</returns>
        public int AppendMultiStringValue(string keyPath, string valueName, string value, bool versionIndependent)
        {
            if (string.IsNullOrEmpty(keyPath) || string.IsNullOrEmpty(valueName) || value == null)
            {
                throw new ArgumentNullException();
            }

            int count = 0;
            string filePath = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore);
            string fileName = filePath + "\\" + keyPath + "\\" + valueName;

            ReadState state = new ReadState(fileName);

            if (!this.dispatcher.CheckAccess())
            {
                // The custom delegate type is needed because BeginInvoke has to carry five
                // arguments. After the wait, state.ReadStream holds the count produced on the
                // dispatcher thread.
                this.dispatcher.BeginInvoke(new AppendMultiStringProcessingDelegate(this.ProcessMultiStringAppend), state, keyPath, valueName, value, versionIndependent);
                state.CompletedEvent.WaitOne();
            }
            else
            {
                this.ProcessMultiStringAppend(state as ReadState, keyPath, valueName, value, versionIndependent);
            }

            // After the wait this holds the boxed count set in ProcessMultiStringAppend's finally
            // block, so it is not null once the event has fired.
            if (state.ReadStream != null)
            {
                count = Convert.ToInt32(state.ReadStream, CultureInfo.InvariantCulture);
            }

            return count;
        }

        /// <summary>
        /// Enumerate all Files under the specified key
        /// </summary>
        /// <param name="keyPath">Relative path of the key whose sub key to be enumerated</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        /// <param name="filter">File Type filter to say files/dirs or all.</param>
        /// <returns>List of sub file names</returns>
        public List<string> EnumKey(string keyPath, bool versionIndependent, FileTypeFilter filter)
        {
            List<string> fileList = null;

            switch (filter)
            {
                case FileTypeFilter.FileOnly:
                    {
                        fileList = this.EnumKeyFile(keyPath, versionIndependent);
                        break;
                    }

                case FileTypeFilter.DirectoryOnly:
                    {
                        fileList = this.EnumKeyDir(keyPath, versionIndependent);
                        break;
                    }

                // Files come first in the result, followed by directories.
                case FileTypeFilter.All:
                    {
                        fileList = this.EnumKeyFile(keyPath, versionIndependent);
                        List<string> temp = this.EnumKeyDir(keyPath, versionIndependent);
                        fileList.AddRange(temp);
                        break;
                    }
            }

            return fileList;
        }

        /// <summary>
        /// Deletes a Key/Value pair from the store.
        /// </summary>
        /// <param name="keyPath">Relative path of the Key whose File to be deleted.</param>
        /// <param name="valueName">Name of the File to be deleted.</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        public void DeleteValue(string keyPath, string valueName, bool versionIndependent)
        {
            // Storage is only touched when at least one part is non-empty.
            if (string.IsNullOrEmpty(keyPath) && string.IsNullOrEmpty(valueName))
            {
                return;
            }

            string store = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore);
            string fileName = store + "\\" + keyPath + "\\" + valueName;
            // A plain StorageState is enough because a delete returns nothing. A missing file or
            // any other failure is swallowed in ProcessDeleteValue.
            StorageState state = new StorageState(fileName);

            if (!this.dispatcher.CheckAccess())
            {
                this.dispatcher.BeginInvoke(new Action<StorageState>(this.ProcessDeleteValue), state);
                state.CompletedEvent.WaitOne();
            }
            else
            {
                this.ProcessDeleteValue(state);
            }
        }

        /// <summary>
        /// Deletes the entire key/value pair(s) for a particular key.
        /// </summary>
        /// <param name="keyPath">Relative path of the Key To be deleted</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        public void DeleteKey(string keyPath, bool versionIndependent)
        {
            if (string.IsNullOrEmpty(keyPath))
            {
                return;
            }

            string filePath = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore);
            filePath += "\\" + keyPath;

            // Unlike the other operations, an off-thread call here does not wait. DeleteKey
            // returns before the directory is removed, and any exception thrown by DeleteDirectory
            // surfaces on the dispatcher thread rather than to this caller.
            if (!this.dispatcher.CheckAccess())
            {
                this.dispatcher.BeginInvoke(new Action<string>(this.DeleteDirectory), filePath);
            }
            else
            {
                this.DeleteDirectory(filePath);
            }
        }

        /// <summary>
        /// Starts a cleanup operation on the dispatcher thread.
        /// </summary>
        public void StartCleanup()
        {
            // Cleanup is always queued, even from the dispatcher thread, and nobody waits for it.
            // Callers cannot rely on old folders being gone when this returns.
            this.dispatcher.BeginInvoke(new Action(this.ProcessCleanUp));
        }

        /// <summary>
        /// Dispose all child objects contained within this object
        /// </summary>
        /// <param name="disposing">
        /// Indicates whether this method is being called by the Dispose method
        /// or the finalizer.  When called by Finalize, child objects don't need to or
        /// should not be Disposed as disposed objects are not supposed to be accessed
        /// from the finalizer.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The store is released only when disposing is true, which happens only through
            // Dispose().
            if (disposing && this.isostore != null)
            {
                this.isostore.Dispose();
                this.isostore = null;
            }
        }

        #region Private Helper Methods

        /// <summary>
        /// The IV comes from the cryptographic random number generator rather than System.Random.
        /// </summary>
        private static byte[] GenerateInitializationVector(int length)
        {
            byte[] data = new byte[length];
            RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();
            random.GetBytes(data);
            return data;
        }

        /// <summary>
        /// Encrypts a block of data using AES Encryption with a key and initialization vector.
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="iv">Initialization Vector</param>
        /// <param name="data">Data to encrypt</param>
        /// <returns>Encrypted Data</returns>
        private static byte[] EncryptData(byte[] key, byte[] iv, byte[] data)
        {
            using (AesManaged rijndael = new AesManaged())
            {
                rijndael.Key = key;
                rijndael.IV = iv;
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(msEncrypt, rijndael.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(data, 0, data.Length);
                        cs.FlushFinalBlock();
                        cs.Close();
                        return msEncrypt.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Decrypts a block of data with a key and initialization vector
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="iv">Initialization Vector</param>
        /// <param name="data">Data to decrypt</param>
        /// <returns>Decrypted Data</returns>
        private static byte[] DecryptData(byte[] key, byte[] iv, byte[] data)
        {
            using (AesManaged rijndael = new AesManaged())
            {
                rijndael.Key = key;
                rijndael.IV = iv;
                using (MemoryStream msDecrypt = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(msDecrypt, rijndael.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(data, 0, data.Length);
                        cs.Flush();
                        cs.Close();
                        byte[] clearText = msDecrypt.ToArray();
                        return clearText;
                    }
                }
            }
        }

        /// <summary>
        /// Enumerate all sub FILE names under the specified key
        /// </summary>
        /// <param name="keyPath">Relative path of the key whose files are to be enumerated</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        /// <returns>List of Sub file names</returns>
        private List<string> EnumKeyFile(string keyPath, bool versionIndependent)
        {
            List<string> value = null;

            if (!string.IsNullOrEmpty(keyPath))
            {
                string filePath = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore);
                // "\\*" lists the files inside keyPath. The names come back without their
                // directory.
                filePath += "\\" + keyPath + "\\*";

                StorageState state = new ReadState(filePath);

                if (!this.dispatcher.CheckAccess())
                {
                    this.dispatcher.BeginInvoke(new Action<ReadState>(this.ProcessEnumKey), state);
                    state.CompletedEvent.WaitOne();
                }
                else
                {
                    this.ProcessEnumKey(state as ReadState);
                }

                ReadState temp = state as ReadState;
                if (temp.ReadStream != null)
                {
                    value = temp.ReadStream as List<string>;
                }
            }

            return value;
        }

        /// <summary>
        /// Enumerate all sub DIRECTORY names under the specified key
        /// </summary>
        /// <param name="keyPath">Relative path of the key whose directories are to be enumerated</param>
        /// <param name="versionIndependent">Indicates if the key path is version independent or not</param>
        /// <returns>List of Sub dir names</returns>
        private List<string> EnumKeyDir(string keyPath, bool versionIndependent)
        {
            List<string> value = null;

            if (!string.IsNullOrEmpty(keyPath))
            {
                string filePath = (versionIndependent ? this.versionIndependentStore : this.versionDependentStore);
                // "\\*" lists the directories inside keyPath.
                filePath += "\\" + keyPath + "\\*";

                StorageState state = new ReadState(filePath);

                if (!this.dispatcher.CheckAccess())
                {
                    this.dispatcher.BeginInvoke(new Action<ReadState>(this.ProcessEnumKeyDir), state);
                    state.CompletedEvent.WaitOne();
                }
                else
                {
                    this.ProcessEnumKeyDir(state as ReadState);
                }

                ReadState temp = state as ReadState;
                if (temp.ReadStream != null)
                {
                    value = temp.ReadStream as List<string>;
                }
            }

            return value;
        }

        /// <summary>
        /// Creates an encryption key and returns its Hashed Value
        /// </summary>
        /// <param name="hash">Hash String</param>
        /// <returns>Hashed Encryption Key</returns>
        private byte[] GetHashkKey(string hash)
        {
            // Placeholder salt; supply the application's own value.
            byte[] salt = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            Rfc2898DeriveBytes keyGenerator = new Rfc2898DeriveBytes(hash, salt);
            return keyGenerator.GetBytes(this.keyLength);
        }

        /// <summary>
        /// Internal function to store a String value
        /// </summary>
        /// <param name="keyPath">full path of where to store the value.</param>
        /// <param name="valueName">Key/Value pair to identify where to store the String</param>
        /// <param name="value">string to store</param>
        private void SetStringValue(string keyPath, string valueName, string value)
        {
            if (string.IsNullOrEmpty(keyPath) || string.IsNullOrEmpty(valueName) || string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException();
            }

            // The trace text includes the value itself, which for an encrypted write is the base64
            // ciphertext or the IV.
            using (EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "Storage.SetStringValue", keyPath + "\\" + valueName + "[" + value + "]"))
            {
                string filePath = string.Empty;
                filePath += keyPath + "\\";
                string fileName = filePath + valueName;

                StorageState state = new WriteState(fileName, filePath, value);

                if (!this.dispatcher.CheckAccess())
                {
                    this.dispatcher.BeginInvoke(new Action<WriteState>(ProcessWrite), state);
                    state.CompletedEvent.WaitOne();
                }
                else
                {
                    this.ProcessWrite(state as WriteState);
                }
            }
        }

        private void ProcessEnumKey(ReadState readState)
        {
            try
            {
                // Any failure leaves ReadStream null, and EnumKeyFile returns null, not an empty
                // list.
                string[] fNames = this.isostore.GetFileNames(readState.FileName);

                List<string> files = new List<string>(fNames);

                readState.ReadStream = files;
            }
            catch
            {
            }
            finally
            {
                readState.CompletedEvent.Set();
            }
        }

        private void ProcessEnumKeyDir(ReadState readState)
        {
            try
            {
                string[] dNames = this.isostore.GetDirectoryNames(readState.FileName);

                List<string> files = new List<string>(dNames);

                readState.ReadStream = files;
            }
            catch
            {
            }
            finally
            {
                readState.CompletedEvent.Set();
            }
        }

        private void ProcessDeleteValue(StorageState storageState)
        {
            try
            {
                this.isostore.DeleteFile(storageState.FileName);              
            }
            catch
            {
            }
            finally
            {
                storageState.CompletedEvent.Set();
            }
        }

        private void ProcessMultiStringRead(ReadState readState)
        {
            if (readState == null)
            {
                throw new ArgumentNullException("readState");
            }          

            try
            {                
                if (this.isostore.FileExists(readState.FileName))
                {
                    List<string> data = null;
                    PlatformStorageFileStream isoFile = null;
                    int retryCount = 0;

                    // Opening is tried at most MaxRetryCount (2) times, and only IOException
                    // triggers another try. If both tries fail, isoFile stays null and the result
                    // stays null. Other exceptions go straight to the outer empty catch.
                    while (isoFile == null && retryCount < MaxRetryCount)
                    {
                        try
                        {
                            isoFile = this.isostore.OpenFile(readState.FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                        }
                        catch (IOException)
                        {
                            retryCount++;
                            continue;
                        }
                    }

                    if (isoFile != null)
                    {
                        using (BinaryReader reader = new BinaryReader(isoFile))
                        {
                            // The count written first sizes the list, and exactly that many
                            // length-prefixed strings follow.
                            int count = reader.ReadInt32();
                            data = new List<string>(count);
                            for (int i = 0; i < count; i++)
                            {
                                data.Add(reader.ReadString());
                            }

                            reader.Close();
                        }
                    }

                    readState.ReadStream = data;
                }
            }
            catch 
            { }
            finally
            {
                readState.CompletedEvent.Set();
            }           
        }

        private void ProcessMultiStringWrite(WriteState writeState)
        {
            // This throws before the try block, so CompletedEvent is not set. The public setter
            // rejects a null list first, so a waiting caller is not reached with a null value.
            if (writeState == null || writeState.StreamToWrite == null)
            {
                throw new ArgumentNullException("writeState");
            }

          try
            {                
                this.isostore.CreateDirectory(writeState.FilePath);
                PlatformStorageFileStream isoFile = null;
                int retryCount = 0;

                while (isoFile == null && retryCount < MaxRetryCount)
                {
                    try
                    {
                        // FileMode.Create truncates any existing list, so writing replaces the
                        // list rather than merging with it.
                        isoFile = this.isostore.OpenFile(writeState.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                    }
                    catch (IOException)
                    {
                        retryCount++;
                        continue;
                    }
                }

                if (isoFile != null)
                {
                    using (BinaryWriter writer = new BinaryWriter(isoFile))
                    {
                        List<String> Data = writeState.StreamToWrite as List<string>;

                        // The count goes first, and both ProcessMultiStringRead and
                        // ProcessMultiStringAppend depend on that.
                        writer.Write(Data.Count);

                        for (int i = 0; i < Data.Count; i++)
                        {
                            writer.Write(Data[i]);
                        }

                        writer.Flush();
                        writer.Close();
                    }
                }
            }
            catch 
            {
            }
            finally
            {
                writeState.CompletedEvent.Set();
            }
        }

        private void ProcessRead(ReadState readState)
        {
            if (readState == null)
            {
                throw new ArgumentNullException("readState");
            }            

            try
            {               
                if (this.isostore.FileExists(readState.FileName))
                {
                    PlatformStorageFileStream isoFile = null;
                    int retryCount = 0;

                    while (isoFile == null && retryCount < MaxRetryCount)
                    {
                        try
                        {
                            isoFile = this.isostore.OpenFile(readState.FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                        }
                        catch (IOException)
                        {
                            retryCount++;
                            continue;
                        }
                    }

                    if (isoFile != null)
                    {
                        using (BinaryReader reader = new BinaryReader(isoFile))
                        {
                            // TypeToRead is the full name of the type the getter passed. A name
                            // not listed here leaves ReadStream null.
                            switch (readState.TypeToRead)
                            {
                                case "System.Int32":
                                    {
                                        readState.ReadStream = reader.ReadInt32();
                                        break;
                                    }

                                case "System.Double":
                                    {
                                        readState.ReadStream = reader.ReadDouble();
                                        break;
                                    }

                                case "System.UInt32":
                                    {
                                        readState.ReadStream = reader.ReadUInt32();
                                        break;
                                    }

                                case "System.Boolean":
                                    {
                                        readState.ReadStream = reader.ReadBoolean();
                                        break;
                                    }

                                case "System.String":
                                    {
                                        readState.ReadStream = reader.ReadString();
                                        break;
                                    }

                                case "System.IO.Stream":
                                    {
                                        // The capacity is only a sizing hint; the bytes are copied
                                        // in 4096-byte chunks until ReadBytes returns an empty
                                        // array at end of file.
                                        int bufferSize = (int)isoFile.Length;

                                        MemoryStream fileStream = new MemoryStream(bufferSize);

                                        byte[] buffer = reader.ReadBytes(4096);

                                        while (buffer.Length > 0)
                                        {
                                            fileStream.Write(buffer, 0, buffer.Length);
                                            buffer = reader.ReadBytes(4096);
                                        }

                                        // The stream is rewound so the caller reads from the first
                                        // byte rather than from the end.
                                        fileStream.Seek(0, SeekOrigin.Begin);
                                        readState.ReadStream = fileStream;
                                        break;
                                    }
                            }

                            reader.Close();
                        }
                    }
                }
            }
            catch 
            {
            }
            finally
            {
                readState.CompletedEvent.Set();
            }          
        }

        private void ProcessWrite(WriteState writeState)
        {
            // As in the list writer, this throws outside the try block, so no event is set. Every
            // public caller passes a non-null value, either a boxed value type or a checked string
            // or stream.
            if (writeState == null || writeState.StreamToWrite == null)
            {
                throw new ArgumentNullException("writeState");
            }           
            
            try
            {               
                // The parent directory is created first, because OpenFile with FileMode.Create
                // does not create missing directories.
                this.isostore.CreateDirectory(writeState.FilePath);

                PlatformStorageFileStream isoFile = null;
                int retryCount = 0;

                while (isoFile == null && retryCount < MaxRetryCount)
                {
                    try
                    {
                        isoFile = this.isostore.OpenFile(writeState.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                    }
                    catch (IOException)
                    {
                        retryCount++;
                        continue;
                    }
                }

                if (isoFile != null)
                {
                    using (BinaryWriter writer = new BinaryWriter(isoFile))
                    {
                        // The encoding is chosen from the boxed value's runtime type and must
                        // match the reader's TypeToRead: 4 bytes for Int32 and UInt32, 8 for
                        // Double, 1 for Boolean, a length-prefixed UTF-8 string for String.
                        // Anything else is treated as a Stream and copied raw.
                        switch (writeState.StreamToWrite.GetType().FullName)
                        {
                            case "System.Int32":
                                {
                                    writer.Write(Convert.ToInt32(writeState.StreamToWrite, CultureInfo.InvariantCulture));
                                    break;
                                }

                            case "System.Double":
                                {
                                    writer.Write(Convert.ToDouble(writeState.StreamToWrite, CultureInfo.InvariantCulture));
                                    break;
                                }

                            case "System.UInt32":
                                {
                                    writer.Write(Convert.ToUInt32(writeState.StreamToWrite, CultureInfo.InvariantCulture));
                                    break;
                                }

                            case "System.Boolean":
                                {
                                    writer.Write(Convert.ToBoolean(writeState.StreamToWrite, CultureInfo.InvariantCulture));
                                    break;
                                }

                            case "System.String":
                                {
                                    // The length prefix written here is what ReadString in
                                    // ProcessRead depends on. A stream written raw is not readable
                                    // through GetStringValue.
                                    writer.Write(writeState.StreamToWrite.ToString());
                                    break;
                                }

                            default:
                                {
                                    // Raw bytes are copied with no header, so the file length is
                                    // exactly the stream's remaining length, and a read as Stream
                                    // returns those bytes unchanged.
                                    Stream stream = writeState.StreamToWrite as Stream;
                                    if (isoFile != null)
                                    {
                                        using (BinaryReader reader = new BinaryReader(stream))
                                        {
                                            byte[] buffer = reader.ReadBytes(4096);

                                            while (buffer.Length > 0)
                                            {
                                                writer.Write(buffer);
                                                buffer = reader.ReadBytes(4096);
                                            }

                                            reader.Close();
                                        }
                                    }

                                    break;
                                }
                        }

                        writer.Flush();
                        writer.Close();
                    }
                }
            }
            catch 
            {
            }
            finally
            {
                // Set in finally so a blocked setter is released even when opening or writing
                // failed. Failures are swallowed, so the caller cannot tell that nothing was
                // written.
                writeState.CompletedEvent.Set();
            }           
        }

        /// <summary>
        /// Appends one string to an existing list file in place and reports the new element count
        /// through readState.ReadStream. The file layout is an Int32 count followed by that many
        /// length-prefixed strings. Only the count at offset 0 and the tail change; the strings
        /// already stored are never rewritten.
        /// </summary>
        private void ProcessMultiStringAppend(ReadState readState, string keyPath, string valueName, string value, bool versionIndependent)
        {
            if (readState == null)
            {
                throw new ArgumentNullException("readState");
            }

            int count = 0;
            try
            {               
                if (this.isostore.FileExists(readState.FileName))
                {
                    PlatformStorageFileStream isoFile = null;
                    int retryCount = 0;

                    while (isoFile == null && retryCount < MaxRetryCount)
                    {
                        try
                        {
                            isoFile = this.isostore.OpenFile(readState.FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                        }
                        catch (IOException)
                        {
                            retryCount++;
                            continue;
                        }
                    }

                    if (isoFile != null)
                    {
                        using (BinaryReader reader = new BinaryReader(isoFile))
                        {
                            // The new count is the stored count plus one. For example, a file
                            // holding 3 strings gets 4 written back, and 4 is what
                            // AppendMultiStringValue returns.
                            count = reader.ReadInt32() + 1;

                            using (BinaryWriter writer = new BinaryWriter(isoFile))
                            {
                                // The writer shares the file stream with the reader, so it must
                                // seek back to 0 to overwrite the count. It then seeks to the end
                                // so the new string lands after the last stored one rather than
                                // over it.
                                writer.Seek(0, SeekOrigin.Begin);
                                writer.Write(count);
                                writer.Seek(0, SeekOrigin.End);
                                writer.Write(value);
                                writer.Flush();
                                writer.Close();
                            }
                            
                            reader.Close();
                        }
                    }
                }
                else
                {
                    // When there is no file yet, the list starts with this single value.
                    // SetMultiStringValue is called here on the dispatcher thread, so its
                    // CheckAccess succeeds and it writes inline instead of queueing and waiting on
                    // itself.
                    count = 1;
                    this.SetMultiStringValue(keyPath, valueName, new List<string>(new string[] { value }), versionIndependent);
                }
            }
            catch 
            { }
            finally
            {
                // This is set in finally so the caller always gets a number. It stays 0 when any
                // step above threw, and every exception is swallowed by the empty catch.
                readState.ReadStream = count;
                // Signalling here releases a caller blocked in AppendMultiStringValue. Without it,
                // an off-thread caller would wait forever.
                readState.CompletedEvent.Set();
            }
        }

        /// <summary>
        /// Removes every top-level directory except the current version's folder and the
        /// version-independent folder. Data written under any earlier version string is lost here,
        /// so values that must survive an upgrade have to be stored with versionIndependent set.
        /// </summary>
        private void ProcessCleanUp()
        {
            // Delete all Old directories
            try
            {
                string[] dirs = this.isostore.GetDirectoryNames();
                foreach (string dir in dirs)
                {
                    // Remove all directories that are not VersionDependentStore or VersionIndpendentStore
                    // For example, Settings, EventLog, all old directories from older versions(eg 6.0.3000.0).
                    if (dir != this.versionDependentStore && dir != this.versionIndependentStore)
                    {
                        this.DeleteDirectory(dir);
                    }
                }
            }
            catch (IOException ioe)
            {
                // Only IOException is caught and traced. Any other exception propagates out of the
                // queued call on the dispatcher thread.
                Tracing.Instance.LogTrace("TraceError", "Storage", "Error cleaning up old directory: " + ioe.Message);
            }
        }

        /// <summary>
        /// Deletes depth-first: subdirectories are removed recursively, then this directory's
        /// files, then the directory itself. Isolated storage only removes empty directories, so
        /// the directory must come last.
        /// </summary>
        private void DeleteDirectory(string directory)
        {
            // delete all sub directories        
            string[] dirs = this.isostore.GetDirectoryNames(directory + "\\*");
            foreach (string dir in dirs)
            {
                this.DeleteDirectory(directory + "\\" + dir);
            }

            // delete all the files in the directory
            string[] allfiles = this.isostore.GetFileNames(directory + "\\*");
            foreach (string f in allfiles)
            {
                this.isostore.DeleteFile(directory + "\\" + f);
            }

            // delete the directory            
            this.isostore.DeleteDirectory(directory);
        }
        #endregion

        /// <summary>
        /// Storage State is the base class for the different storage
        /// state e.g. read, write.
        /// </summary>
        private class StorageState
        {
            private string fileName;

            /// <summary>
            /// AutoResetEvent starts unsignalled. Each state object serves one operation: one Set
            /// by the worker, one WaitOne by the caller.
            /// </summary>
            private AutoResetEvent completedEvent;

            public StorageState(string fileName)
            {
                this.fileName = fileName;
                this.completedEvent = new AutoResetEvent(false);
            }
            
            /// <summary>
            /// Gets FileName
            /// </summary>
            public string FileName
            {
                get { return this.fileName; }
            }

            /// <summary>
            /// Gets CompletedEvent
            /// </summary>
            public AutoResetEvent CompletedEvent
            {
                get { return this.completedEvent; }
            }
        }

        /// <summary>
        /// Sub Class used to contain information about 
        /// a storage read operation.
        /// </summary>
        private class ReadState : StorageState
        {
            /// <summary>
            /// Holds whatever the worker produced: a boxed number, a string, a MemoryStream, a
            /// List&lt;string&gt; or an Int32 count, depending on the operation. It stays null when
            /// nothing was read.
            /// </summary>
            private object readStream;

            /// <summary>
            /// An empty string matches no case in ProcessRead. The single-argument constructor is
            /// only used by operations whose worker ignores this field.
            /// </summary>
            private string typeToRead = string.Empty;

            public ReadState(string fileName)
                : base(fileName)
            {
            }

            public ReadState(string fileName, string typeToRead)
                : this(fileName)
            {
                this.typeToRead = typeToRead;
            }
            
            /// <summary>
            /// Gets or sets ReadStream
            /// </summary>
            public object ReadStream
            {
                get { return this.readStream; }
                set { this.readStream = value; }
            }

            /// <summary>
            /// Gets TypeToRead
            /// </summary>
            public string TypeToRead
            {
                get { return this.typeToRead; }
            }
        }

        /// <summary>
        /// Sub class used to contain information about
        /// a storage write operation.
        /// </summary>
        private class WriteState : StorageState
        {
            private object streamToWrite;

            private string filePath;

            /// <summary>
            /// filePath is the directory to create; fileName is the file inside it.
            /// </summary>
            public WriteState(string fileName, string filePath, object streamToWrite)
                : base(fileName)
            {
                this.filePath = filePath;
                this.streamToWrite = streamToWrite;
            }
            
            /// <summary>
            /// Gets StreamToWrite
            /// </summary>
            public object StreamToWrite
            {
                get { return this.streamToWrite; }
            }

            /// <summary>
            /// Gets FilePath
            /// </summary>
            public string FilePath
            {
                get { return this.filePath; }
            }
        }

        /// <summary>
        /// Delegate type for AppendMultiStringValue method
        /// </summary>
        private delegate void AppendMultiStringProcessingDelegate(ReadState state, string keyPath, string valueName, string value, bool versionIndependent);
    }
}
