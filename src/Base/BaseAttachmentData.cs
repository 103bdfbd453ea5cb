/*
 * Holds an attachment payload as either a string or a byte array and exposes it as a stream, as a
 * copy written into a file consumer, or as text. The constructors and the From and Clone factories
 * fix the initial kind. The Text and Data setters switch kind by clearing the other field, so at
 * most one field is ever set. Exists and Length are derived from whichever field is non-null, and
 * text is always measured and emitted as UTF-8.
 */
using System.Text;
using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Base
{
    public class BaseAttachmentData : IAttachmentData, IFileSystemInfoExists, IFileSystemInfoLength
    {
        private string text;
        private byte[] data;
        private AttachmentDataType dataType;

        public BaseAttachmentData(string text)
        {
            this.text = text;
            dataType = AttachmentDataType.Text;
        }

        public BaseAttachmentData(byte[] data)
        {
            this.data = data;
            dataType = AttachmentDataType.Data;
        }

        /// <summary>
        /// Copies only the field that matches source.DataType. Any other DataType value leaves both
        /// fields null and dataType at its default, so Exists is false.
        /// </summary>
        public BaseAttachmentData(IAttachmentData source)
        {
            switch (source.DataType)
            {
                case AttachmentDataType.Text:
                    text = source.Text;
                    dataType = AttachmentDataType.Text;
                    break;
                case AttachmentDataType.Data:
                    data = source.Data;
                    dataType = AttachmentDataType.Data;
                    break;
            }
        }

        /// <summary>
        /// Null input yields null rather than an instance whose Exists is false; the byte-array
        /// overload and Clone follow the same rule.
        /// </summary>
        public static BaseAttachmentData From(string text)
        {
            if (text == null)
            {
                return null;
            }
            return new BaseAttachmentData(text);
        }

        public static BaseAttachmentData From(byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            return new BaseAttachmentData(data);
        }

        public static BaseAttachmentData Clone(IAttachmentData source)
        {
            if (source == null)
            {
                return null;
            }
            return new BaseAttachmentData(source);
        }

        #region IAttachmentData (virtual) implementation
        /// <summary>
        /// Bytes take precedence over text, and text is encoded as UTF-8, so "aé" opens as a 3-byte
        /// stream. The method returns null when neither field is set.
        /// </summary>
        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            if (Exists)
            {
                if (data != null)
                {
                    return new MemoryStream(data);
                }
                if (text != null)
                {
                    return new MemoryStream(Encoding.UTF8.GetBytes(text));
                }
            }
            return null;
        }

        /// <summary>
        /// Runs OnGetWorker through AsyncTask with ExpectTaskState.Sync. The worker's bool reports
        /// whether a payload existed to write.
        /// </summary>
        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return AsyncTask
                .NewTask(string.Empty, OnGetWorker, storage, completed, userState)
                .Start(ExpectTaskState.Sync);
        }

        private bool OnGetWorker(AsyncTask task, IFileConsumer storage)
        {
            if (Exists)
            {
                // The consumer stream is disposed when the using block ends. The writer below is
                // never disposed itself, so its Flush is what moves buffered characters into the
                // stream before that disposal.
                using (Stream stream = IFileConsumerHelper.Create(storage))
                {
                    if (data != null)
                    {
                        stream.Write(data, 0, data.Length);
                    }
                    else if (text != null)
                    {
                        StreamWriter writer = new StreamWriter(stream, Encoding.UTF8);
                        writer.Write(text);
                        writer.Flush();
                    }
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region IAttachmentData implementation
        public AttachmentDataType DataType
        {
            get { return dataType; }
        }

        public string Text
        {
            get { return text; }
            set
            {
                data = null;
                text = value;
                dataType = AttachmentDataType.Text;
            }
        }

        /// <summary>
        /// Stored text is returned as it is, whatever encoding is passed; only a byte payload is
        /// decoded with the given encoding.
        /// </summary>
        public string GetText(Encoding encoding)
        {
            if (text != null)
            {
                return text;
            }
            if (data != null)
            {
                return encoding.GetString(data);
            }
            return null;
        }

        public byte[] Data
        {
            get { return data; }
            set
            {
                text = null;
                data = value;
                dataType = AttachmentDataType.Data;
            }
        }

        public bool Exists
        {
            get { return data != null || text != null; }
        }

        /// <summary>
        /// Agrees with the byte count Open produces, so text "aé" reports 3. The result is -1 when
        /// neither field is set.
        /// </summary>
        public long Length
        {
            get
            {
                if (data != null)
                {
                    return data.Length;
                }
                if (text != null)
                {
                    return Encoding.UTF8.GetByteCount(text);
                }
                return -1;
            }
        }
        #endregion
    }
}
