using System.Data.SQLite;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Adds local-file paths to the attachment record; localpath takes priority over the stored
    /// data.
    /// </summary>
    public class BaseLocalAttachmentRecord : BaseAttachmentRecord
    {
        /// <summary>
        /// 在脚本中查找附件的相对目录
        /// </summary>
        public string previewPath;

        /// <summary>
        /// 本地附件的绝对路径。优先级最高。
        /// </summary>
        public string localpath;

        /// <summary>
        /// 本地附件的预览图路径
        /// </summary>
        public string localthumb;
    }
}
