using System;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Resolves files inside an iOS backup: map domain and relative path to a file id, then the id
    /// to a path or file object.
    /// </summary>
    public interface IIOSBackupStorage
    {
        string FullName { get; }
        string UniqueDeviceID { get; }
        string Name { get; }
        Version ProductVersion { get; }
        string ProductType { get; }
        string Model { get; }
        string SerialNumber { get; }
        string GetBackupFileId(string domain, string relativePath);
        string GetBackupFilePath(string fileId);
        IMutableFileInfo GetBackupFile(string fileId);

        int ThumbnailFormatKey { get; }
    }

    /// <summary>
    /// Fixed backup file ids used as keys for GetBackupFilePath and GetBackupFile. Each value is a
    /// 40-character lowercase hexadecimal string. Several entries cover one kind of data, such as
    /// call history, browser history, recordings and alarm clock, because different store layouts
    /// are read from different files. Changing a value makes that lookup miss the file.
    /// </summary>
    public static class IOSBackupFileIds
    {
        public const string ViberMsgDB = "83b9310399a905c7781f95580174f321cd18fd97";
        public const string WhatsAppMsgDB = "7c7fba66680ef796b916b067077cc246adacf01d";
        public const string WhatsAppContactDB = "b8548dc30aa1030df0ce18ef08b882cf7ab5212f";
        public const string LineAccountPList = "57d414db0dcad3bdb4b651f0684b483343854064";
        public const string SMSDB = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";
        public const string AddressBookDB = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
        public const string AddressBookImagesDB = "cd6702cea29fe89cf280a76794405adb17f9a0ee";
        public const string AccountsDB = "943624fd13e27b800cc6d9ce1100c22356ee365c";
        public const string CallHistory7DB = "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";
        public const string CallHistoryDB = "5a4935c78a5255723f707230a451d79c540d2741";
        public const string CalendarDB = "2041457d5fe04d39d0ab481178355df6781e6858";
        public const string NotesDB = "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c";
        public const string Notes9DB = "4f98687d8ab0d6d1a371110e6b7300f6e465bef2";
        public const string BookmarkDB = "d1f062e2da26192a6625d968274bfda8d07821e4";
        public const string PhotosDB = "12b144c0bd44f2b3dffd9186d3f9c05b917cee25";
        public const string VoicemailDB = "992df473bbb9e132f4b3b6e4d33f72171e97bc7a";
        public const string BrowserCookieDB = "fdda2f81cc0b838dc00e3050b14da7ef2d835f3c";
        public const string BrowserHistory6DB = "1d6740792a2b845f4c1e6220c43906d7f0afe8ab";
        public const string BrowserHistory7DB = "ed50eadf14505ef0b433e0c4a380526ad6656d3a";
        public const string BrowserHistory8DB = "e74113c185fd8297e140cfcf9c99436c5cc06b57";
        public const string RecordingDB = "303e04f2a5b473c5ca2127d65365db4c3e055c05";
        public const string Recording12DB = "d772584b01fa324f5e88f2775869130f56a46e02";
        public const string Recording15DB = "b39e461eaa52a8cc6117e343be5f7abc6bd9fca4";
        public const string AlarmClockPList = "f30d6ef41c65177e0d949cbbefa7e114bb39a212";
        public const string AlarmClock12PList = "cc723e4537a6d5120fb720dda7dd18b10f3f4a97";
        public const string BlockedNumberPList = "87e0d90ff42cd4c7453134571403103fb97af437";
        public const string RingtonesPList = "5e95bc577c6bbd26b76d23faac9233507f12fc27";
        public const string PurchasesRingtonesPList = "7e827c94bd01f970a963078e2f9d6f5182c2d31e";

        public const string SpringBoardPList = "662bc19b13aecef58a7e855d0316e4cf61e2642b";
    }
}
