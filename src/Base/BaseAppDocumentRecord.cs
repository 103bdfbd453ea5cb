using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Base class of app document record
    /// </summary>
    public class BaseAppDocRecord : DataRecord
    {
        public string appid;
        public string appname;
        public string sandboxName;
        public string rootpath;
    }

    /// <summary>
    /// Data access record for <see cref="BaseAppDocumentFile"/>
    /// </summary>
    public class BaseAppDocumentFileRecord : DataRecord
    {
        public string Title;
        public string Path;
        public string FileName;
        public string Extension;
        public DateTime AddedTime;
        public DateTime ModifiedTime;
        /// <summary>
        /// MimeType starts as an empty string rather than null, and StoreMedium starts as Memory.
        /// Other fields keep their type defaults.
        /// </summary>
        public string MimeType = string.Empty;
        public MediaType MediaType;
        public long FileSize;
        public StoreMedium StoreMedium = StoreMedium.Memory;
    }
}
