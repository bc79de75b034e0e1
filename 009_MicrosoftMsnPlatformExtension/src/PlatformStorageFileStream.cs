namespace Microsoft.Msn.PlatformExtension
{
    using System;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Windows.Browser;

    /// <summary>
    /// A Stream wrapper over a host file object. All data crosses the bridge as base64 text and
    /// every number comes back as a string, which is parsed with the invariant culture.
    /// </summary>
    [global::System.CLSCompliant(false)]
    public class PlatformStorageFileStream : Stream
    {
        #region Private members

        const String NativeSdkError = "this.nativeStream";
        const String CommitString = "Commit";
        const String GetLength = "GetLength";
        const String SeekString = "Seek";
        const String ReadString = "Read";
        const String OutOfStorageError = "Out of storage";
        const String WriteString = "Write";
        const String SetSizeString = "SetSize";
        const String CloseString = "Close";
        ScriptObject nativeStream;
        /// <summary>
        /// bytesInBuffer counts bytes written since this stream was opened. The static total sums
        /// the counts of every open stream and is only reduced in Close, so it grows with each
        /// Write until the streams are closed.
        /// </summary>
        long bytesInBuffer = 0; // # of bytes written to the storage file but not flushed yet
        private static long totalBytesInBuffer = 0; // total # of bytes written to the storage files but not flushed yet in the application thread.
        FileAccess accessType;

        #endregion

        /// <summary>
        /// This function is an internal function.  Hence the application programmer
        /// will not have direct access to the constructor, but open the IsolatedStorageFile
        /// (the public API via the public method OpenFile of the IsolatedStorageFile object.
        /// </summary>
        /// <param name="access">Specifies whether the app manager can read or write</param>
        /// <param name="ScriptObject"> Native object that does the actual file access</param>
        ///
        /// <exception cref="T:System.ArgumentNullException">
        /// If the jScript object is null.
        /// </exception>
        internal PlatformStorageFileStream(ScriptObject stream, FileAccess access)
        {
            if (null == stream) throw new ArgumentNullException();
            nativeStream = stream;
            accessType = access;
        }

        #region Parameters
        /// <summary>
        /// true if the file can be read (FileAccess, where Read is set)
        /// false for FileAccess.Write
        /// </summary>
        #endregion
        public override bool CanRead
        {
            get
            {
                bool canRead = false;
                if (FileAccess.Read == accessType || FileAccess.ReadWrite == accessType)
                {
                    canRead = true;
                }
                return canRead;
            }
        }

        #region Parameters
        /// <summary>
        /// true if the file can be written to (FileAccess, where Write is set)
        /// false for FileAccess.Read
        /// </summary>
        #endregion
        public override bool CanWrite
        {
            get
            {
                bool canWrite = false;
                if (FileAccess.Write == accessType || FileAccess.ReadWrite == accessType)
                {
                    canWrite = true;
                }
                return canWrite;
            }

        }

        #region Parameters
        /// <summary>
        /// Returns true (We are supporting seek in all modes)
        /// </summary>
        #endregion
        public override bool CanSeek
        {
            get
            {
                return true;
            }
        }

        #region Parameters
        /// <summary>
        /// Length property (the length of the stream in bytes)
        /// </summary>
        #endregion
        public override long Length
        {
            get
            {
                // After Close, nativeStream is null, and Length throws ObjectDisposedException.
                // Seek, Read, Write and SetLength have no such check and would fail with
                // NullReferenceException instead.
                if (null == nativeStream) throw new ObjectDisposedException(PlatformStorageFileStream.NativeSdkError); // throw an exception if called after the file is closed

                // The host reports the length as a string. For example, "1024" is parsed into
                // 1024L.
                String result = (String)nativeStream.Invoke("GetLength");
                return Int64.Parse(result, CultureInfo.InvariantCulture);
            }
        }

        #region Parameters
        /// <summary>
        /// Returns the position in the stream
        /// This always returns the current position. 
        /// </summary>
        #endregion
        public override long Position
        {
            get
            {
                // Reading the position is a zero-length relative seek, so every read of Position
                // is one round trip to the host.
                return Seek(0, SeekOrigin.Current);
            }
            set
            {
                Seek(value, SeekOrigin.Begin);
            }
        }

        #region Overview
        /// <summary>
        /// Seeks the current position of the stream (seeks on the JScript object which represents
        /// the stream object.
        /// </summary>
        /// <param name="offset">The amount to seek/move the stream by.</param>
        /// <param name="origin">Start, end and current</param>
        /// <returns>The new position in the stream</returns>
        #endregion
        public override long Seek(long offset, SeekOrigin origin)
        {
            object[] parameters = new object[2];

            parameters[0] = offset;
            int iOrigin = 0;
            // An unknown origin keeps the value 0 and is treated as Begin.
            switch (origin) // corresponds to the enumeration on the native side
            {
                case SeekOrigin.Begin:
                    iOrigin = 0; // set the type of the seek - start (not relative).
                    break;
                case SeekOrigin.Current:
                    iOrigin = 1; // set the type of the seek - current (relative).
                    break;
                case SeekOrigin.End:
                    iOrigin = 2; // set the type of the seek - end (not relative?).
                    break;
            }
            parameters[1] = iOrigin;
            // The host returns the new absolute position as a string.
            String result = (String)nativeStream.Invoke("Seek", parameters);
            return Int64.Parse(result, CultureInfo.InvariantCulture);
        }

        #region Overview
        /// <summary>
        /// Read the stream and return the number of bytes that were read
        /// Casing is used by the JavaScript to ensure success.
        /// </summary>
        /// <param name="buffer"> Address of the buffer to fill the bytes from the 'native' side. 
        /// The caller needs to ensure that this buffer is atleast 'count' bytes in length.
        /// The caller may specify different values of 'count' than buffer.Length.The caller also
        /// may use different values of 'offset' as an index into the buffer.This makes random reads
        /// of the source possible.</param>
        /// <param name="offset"> offset of where to write in the buffer parameters </param>
        /// <param name="count">No of Bytes i.e. the number of bytes to read</param>
        /// <returns>The number of bytes actually read. This aid the caller in determining the completion of the transaction</returns>
        #endregion
        public override int Read(byte[] buffer, int offset, int count)
        {
            int iRet = 0; // return value
            // A zero count returns 0 without calling the host.
            if (0 == count)
            {
                // apparently we have an acesss with a count of 0
                iRet = count; // store the value of the stream position and return it as #of bytes actually read. 
            }
            else
            {
                // The host returns the data as base64. The number of bytes decoded, not count,
                // decides how many are copied, so an empty string means end of file and returns 0.
                String result = (String)nativeStream.Invoke("Read", count);

                Byte[] base64data = System.Convert.FromBase64String(result);
                // write to the output buffer starting at offset
                int i = offset; // the output buffer

                // There is no bounds check here. The caller's buffer must hold offset plus the
                // number of decoded bytes, or this throws IndexOutOfRangeException partway through
                // the copy.
                foreach (byte b in base64data)
                {
                    buffer[i] = b;
                    i++;
                }
                // For example, offset 10 and 4 decoded bytes leave i at 14, and the method returns
                // 4.
                iRet = (i - offset); // calculate and return the number of bytes read.
            }
            return iRet;
        }

        #region Overview
        /// <summary>
        /// The Write takes the incoming buffer and writes to the Javascript object
        /// and the number of bytes written. This internally needs to check for I/O completion
        /// since we expose these as synchronous calls.
        /// </summary>
        /// <param name="buffer"> Address of the buffer to fill the bytes from the 'native' side. 
        /// The caller needs to ensure that this buffer is atleast 'count' bytes in length.
        /// The caller may specify different values of 'count' than buffer.Length.The caller also
        /// may use different values of 'offset' as an index into the buffer.This makes random reads
        /// of the source possible.</param>
        /// <param name="offset">offset of where to write from in the buffer parameters </param>
        /// <param name="count">No of Bytes i.e. the number of bytes to write</param>
        #endregion
        public override void Write(byte[] buffer, int offset, int count)
        {
            // The data is written synchronously as base64. CanWrite is not consulted, so a
            // read-only stream relies on the host to refuse the write.
            nativeStream.Invoke("Write", Convert.ToBase64String(buffer, offset, count));
            bytesInBuffer += count;
            totalBytesInBuffer += count;
        }

        #region Overview
        /// <summary>
        /// Used to reset the Length of the file to the value stated. In case the user is requesting a 
        /// reduction in size, the file is truncated. In case the user is requesting an increase in file 
        /// size, the file is reset to the value with pad of zero's to the end. The operation is not commited 
        /// i.e. Flush needs to be called to commit the operation.
        /// </summary>
        /// <param name="value">The new requested value for the Length</param>
        #endregion
        public override void SetLength(long value)
        {
            nativeStream.Invoke("SetSize", value);
        }

        #region Overview
        /// <summary>
        /// Close the stream, null the native stream object so functions called after
        /// a Close can throw a proper error (ObjectDisposedException)
        /// </summary>
        #endregion
        public override void Close()
        {
            if (null != nativeStream)
            {
                // The data is committed before the handle is closed. Reversing these two calls
                // would leave a closed handle that cannot be committed.
                nativeStream.Invoke("Commit", 0); // this will ask the native side to flush the properties of the stream object.
                nativeStream.Invoke("Close");// Close the stream
                // Clearing the handle makes a second Close a no-op and makes Length throw
                // ObjectDisposedException.
                nativeStream = null; // and mark it null so that we throw exceptions when we attempt to use the object after close

                GC.SuppressFinalize(this);//we have already released resources
                // Removes this stream's share from the shared total, so each stream is subtracted
                // once.
                totalBytesInBuffer -= bytesInBuffer;
                bytesInBuffer = 0;
            }
        }

        /// <summary>
        /// Flush - Free all buffers.
        /// </summary>
        public override void Flush()
        {
            if (null != nativeStream)
            {
                // Flush is a commit on the host. It does nothing after Close.
                nativeStream.Invoke("Commit", 0);
            }
        }
    }
}
