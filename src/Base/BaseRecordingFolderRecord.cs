/*
 * Holds one ZFOLDER row as read by IOSRecordingDB's folder query, whose column aliases match these
 * field names, including itemsCount from ZCOUNTOFRECORDINGS.
 */
namespace ZALRELIN.Device.Base
{
    public class BaseRecordingFolderRecord : DataRecord
    {
        [global::System.Reflection.Obfuscation]
        public int folderId;
        [global::System.Reflection.Obfuscation]
        public string folderName;
        [global::System.Reflection.Obfuscation]
        public string uid;
        [global::System.Reflection.Obfuscation]
        public int itemsCount;
        [global::System.Reflection.Obfuscation]
        public int type;
        [global::System.Reflection.Obfuscation]
        public int rank;
    }
}
