using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using UnixPath=System.IO.UnixPath;

namespace ZALRELIN.Device.Base
{
  /// <summary>
  /// This reads and edits the messaging database, plus an optional photo-library database used to
  /// resolve camera-roll attachments. Paths are either given directly or resolved from a backup by
  /// file key.
  /// </summary>
  public class ViberDB : IViberDB, IDisposable
  {
    SQLiteTransaction transaction;
    SqliteHelper helper;
    SqliteHelper photoHelper;
    IIOSBackupStorage backupInfo;

    string dbPath;
    string photoDBPath;
    bool needCheckCreateDB;

    //Primary Key
    int conversationSign;
    int memberSign;
    int contactSign;
    int attachmentSign;

    public ViberDB(string dbPath, string photoDBPath, bool needCheckCreateDB)
    {
      this.dbPath = dbPath;;
      this.photoDBPath = photoDBPath;
      this.needCheckCreateDB = needCheckCreateDB;

      // The main database is opened with Unix-epoch UTC dates and WAL journaling.
      this.helper = new SqliteHelper(dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);

      // The photo database is optional. When it is absent, photoHelper stays null and camera-roll
      // attachments keep no resolved path.
      if(!String.IsNullOrEmpty(photoDBPath) && File.Exists(photoDBPath))
      {
        this.photoHelper = new SqliteHelper(photoDBPath);
      }
    }

   public ViberDB(IIOSBackupStorage backupInfo , bool needCheckCreateDB)
    {
      this.backupInfo = backupInfo;
      // These are backup file keys used as they stand to locate the two database files.
      dbPath = backupInfo.GetBackupFilePath(IOSBackupFileIds.ViberMsgDB);
      photoDBPath = backupInfo.GetBackupFilePath(IOSBackupFileIds.PhotosDB);
      this.needCheckCreateDB = needCheckCreateDB;

      this.helper = new SqliteHelper(dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);

      if(!string.IsNullOrEmpty(photoDBPath) && File.Exists(photoDBPath))
      {
        this.photoHelper = new SqliteHelper(photoDBPath);
      }
    }

    #region IDisposable Members
    public void Dispose()
    {
      // The photo helper exists only when its file was found at construction.
      helper.Dispose();
      if(photoHelper != null)
      {
        photoHelper.Dispose();
      }
    }
    #endregion

    #region IViberDB Members
    public string DBPath
    {
      get{ return dbPath; }
    }

    public bool Exists
    {
      get{ return File.Exists(dbPath); }
    }

    public int GetChatCount()
    {
      return helper.ExecuteIntScalar("select count(*) from ZCONVERSATION");
    }

    public int GetChatMsgCount(int chatid)
    {
      return helper.ExecuteIntScalar("select count(*) from ZVIBERMESSAGE where ZCONVERSATION = @chatid", new SQLiteParameter("@chatid", chatid));
    }

    public int GetMsgCount()
    {
      // Only messages with text are counted, so attachment-only and text-less rows are left out.
      return helper.ExecuteIntScalar("select count(*) from ZVIBERMESSAGE where ZTEXT is not null");
    }

    public int GetCalllogCount()
    {
      return helper.ExecuteIntScalar("select count(*) from ZRECENT");
    }

    public IEnumerable<BaseViberCallLog> GetCallLogs()
    {
      var callLogs = helper.ExecuteDataReader<ViberCall>(ViberSql.selectViberCallLogs);
      foreach(var x in callLogs)
      {
        var calllog = new BaseViberCallLog();
        x.Fill(calllog);

        // Icon lookup order: a spotlight icon under ViberIcons when the contact is flagged as
        // such, otherwise ContactIcons. If that file is missing and the contact has an icon, the
        // spotlight name under ContactIcons is tried. The file name handed on stays "<uid>.jpg" in
        // every case.
        var headimage = x.contactuid + ".jpg";
        var headimagepath = UnixPath.Combine("com.viber", "ContactIcons", headimage);
        if(x.isvibericon != 0)
        {
          headimagepath = UnixPath.Combine("com.viber", "ViberIcons", x.contactuid + "spotlight.jpg");
        }

        if(backupInfo != null)
        {
          var localpath = backupInfo.GetBackupFilePath("AppDomainGroup-group.viber.share.container", headimagepath);
          if(!File.Exists(localpath) && x.isicon != 0)
          {
            localpath = backupInfo.GetBackupFilePath("AppDomainGroup-group.viber.share.container", UnixPath.Combine("com.viber", "ContactIcons", x.contactuid + "spotlight.jpg"));
          }

          var fileProvide = new FileProvider(localpath, headimage);
          calllog.headImage = new BaseThumbnailImage(fileProvide, null);
        }
        yield return calllog;
      }
    }

    public IEnumerable<BaseViberChatRecord> GetThreads()
    {
      var threads = helper.ExecuteDataReader<ViberChat>(ViberSql.selectViberChats);
      foreach(var x in threads)
      {
        var chatRecord = new BaseViberChatRecord();
        x.Fill(chatRecord);

        // A group icon is resolved only in backup mode, since the path comes from the backup
        // container.
        if(!String.IsNullOrEmpty(x.iconid) && (this.backupInfo != null))
        {
          chatRecord.chatIcon = new BaseThumbnailImage( backupInfo.GetBackupFilePath("AppDomainGroup-group.viber.share.container", UnixPath.Combine("com.viber", "Groups", x.groupid, "Icons", x.iconid + ".jpg")), null);
        }

        var groupRoles = GetChatGroupRoles(x.id);
        foreach(var y in groupRoles)
        {
          var numberInfo = chatRecord.numberInfos.Add(y.id, y.number, y.name);
          // An unnamed chat is labelled "Group" when its role is above zero. An unnamed one-to-one
          // chat (role 0) takes the participant's name. With several participants the last one
          // wins.
          if(x.rolenum > 0 && string.IsNullOrEmpty(x.name))
          {
            chatRecord.chatName = "Group";
          }
          else if(x.rolenum == 0 && string.IsNullOrEmpty(x.name))
          {
            chatRecord.chatName = y.name;
          }

          var contactItem = this.GetContactInfo(y.id);
          if( (contactItem != null) && (backupInfo != null))
          {
            var headlocalpath = UnixPath.Combine("com.viber", "ContactIcons", contactItem.headimageuid + ".jpg");
            // Contacts without their own icon use the icon id found through the member's icon
            // revision, stored under ViberIcons with a spotlight suffix.
            if(!contactItem.isicon)
            {
              headlocalpath = UnixPath.Combine("com.viber", "ViberIcons", contactItem.headimageuid + "spotlight.jpg");
            }
            var fullLocalPath = backupInfo.GetBackupFilePath("AppDomainGroup-group.viber.share.container", headlocalpath);
            if( File.Exists(fullLocalPath) == false && contactItem.isicon)
            {
              fullLocalPath = backupInfo.GetBackupFilePath("AppDomainGroup-group.viber.share.container", UnixPath.Combine("com.viber", "ContactIcons", contactItem.headimageuid + "spotlight.jpg"));
            }
            numberInfo.HeadImage = new BaseThumbnailImage(fullLocalPath, null);
          }
        }

        yield return chatRecord;
      }
    }

    public IEnumerable<BaseViberMessageRecord> GetItems(IViberThread thread)
    {
      var viberMsgs = helper.ExecuteDataReader<ViberMsg>(ViberSql.selectViberChatsMsg, new SQLiteParameter("@chatid", thread.Id));
      foreach(var x in viberMsgs)
      {
        var viberMsg = new BaseViberMessageRecord();
        x.Fill(viberMsg);
        yield return viberMsg;
      }
    }

    public IEnumerable<BaseViberAttachmentRecord> GetAttachments(IViberMsgItem item)
    {
      var attachments = helper.ExecuteDataReader<ViberAttachment>(ViberSql.selectViberMsgAttachmentFromAttachmentId, new SQLiteParameter("@id", item.AttachmentId));
      foreach(var x in attachments)
      {
        var attachment = new BaseViberAttachmentRecord();
        x.Fill(attachment);
        // Attachments carry no time of their own here, so both times are taken from the owning
        // message.
        attachment.createTime = attachment.modifiedTime = item.Time;

        // When no path was built from the attachment type, a photo-library id is resolved through
        // the photo database. The id is cut at '/' to get the asset UUID that is matched against
        // ZUUID.
        if(String.IsNullOrEmpty(attachment.path) &&  !string.IsNullOrEmpty(x.photolibraryid) && (this.photoHelper != null))
        {
          var uuid = x.photolibraryid.TrimAfter('/');
          var metadata = photoHelper.ExecuteDataItem<photo>("select DISTINCT asset.Z_PK as id, ZUUID as uid, ZDIRECTORY as directory, ZFILENAME as filename, ZUNIFORMTYPEIDENTIFIER as uti from ZGENERICASSET as asset where ZUUID=@uuid", new SQLiteParameter("@uuid" , uuid));
          if(metadata != null)
          {
            attachment.domain = "CameraRollDomain";
            attachment.cameraPath = UnixPath.Combine(metadata.directory, metadata.filename);
            // Camera-roll files are addressed under Media in CameraRollDomain. The bare
            // directory/filename is kept separately for the thumbnail lookup.
            attachment.path = UnixPath.Combine("Media", attachment.cameraPath);
            attachment.title = UnixPath.GetFileName(metadata.filename);
            // The MIME type from the UTI replaces the extension-based one only when a mapping
            // exists.
            var mimtype = MimeTypes.FromUTIType(metadata.uti);
            if(!string.IsNullOrEmpty(mimtype))
            {
              attachment.mimeType = mimtype;
            }
          }
        }

        // Local files are resolved only in backup mode, and only once both a domain and a relative
        // path are known.
        if((backupInfo != null) && (!string.IsNullOrEmpty(attachment.path)) && (!String.IsNullOrEmpty(attachment.domain)))
        {
          attachment.localpath = backupInfo.GetBackupFilePath(attachment.domain, attachment.path);

          if(!string.IsNullOrEmpty(attachment.cameraPath))
          {
            attachment.localthumb = backupInfo.GetThumbnailsPhotoPath(attachment.cameraPath);
          }
        }

        yield return attachment;
      }
    }

    public int GetAttachmentCount()
    {
      return helper.ExecuteIntScalar("select count(*) from ZATTACHMENT");
    }

    public ViberContactItem GetContactInfo(int contactid)
    {
      var result = helper.ExecuteDataItem<ViberContactItem>("select Z_PK as id, ZCONTACTID as uid, ZDATAHASH as datahash, ZISICON as isicon from ZABCONTACT where Z_PK = @id", new SQLiteParameter("@id", contactid));
      if(result != null)
      {
        // A contact with its own icon uses its contact id as the icon name. Otherwise the icon id
        // is taken from a member whose icon revision matches the contact's data hash, and it may
        // be null when none matches.
        if(result.isicon)
        {
          result.headimageuid = result.uid;
        } 
        else 
        {
          result.headimageuid = helper.ExecuteStringScalar("select ZICONID from ZMEMBER where ZDISPLAYICONREVISION = @datahash", new SQLiteParameter("@datahash", result.datahash));
        }
      }
      return result;
    }

    public IEnumerable<ViberContactPropertyItem> GetNormalProperties(ViberContactItem contactItem)
    {
      return helper.ExecuteDataReader<ViberContactPropertyItem>("select Z_PK as id, ZLABEL as lable, ZPHONE as number, ZCANONIZEDPHONENUM as canonizedphonenum  from ZABCONTACTNUMBER where ZCONTACT = @contactid",  new SQLiteParameter("@contactid", contactItem.id));
    }

    /// <summary>
    /// Only deletion is acted on. New and updated threads are ignored and return 0.
    /// </summary>
    public int UpdateItem(IViberThread thread)
    {
      int ret = 0;
      switch(thread.ItemState)
      {
      case DataItemState.Delete:
        return DeleteThread(thread);
      case DataItemState.Update:
      case DataItemState.New:
      default:
        break;
      }
      return ret;
    }

    public int UpdateCallItem(ICallItem item)
    {
      switch(item.ItemState)
      {
      case DataItemState.Delete:
        return DeleteCallLog(item);

      case DataItemState.Update:
      case DataItemState.New:
      default:
        break;
      }

      return 0;
    }

    /// <summary>
    /// This always reports 1, even when ClearViber logged a failure.
    /// </summary>
    public int ClearAll()
    {
      ClearViber();
      return 1;
    }

    /// <summary>
    /// This opens the main connection and starts a transaction that covers the following delete and
    /// clear calls until EndUpdate.
    /// </summary>
    public void BeginUpdate()
    { 
      helper.Open(); 
      transaction = helper.Connection.BeginTransaction();
    }

    /// <summary>
    /// The field is cleared before Commit, so a second EndUpdate, or one after a failed commit,
    /// does nothing. On failure the transaction is rolled back, the exception is rethrown, and the
    /// transaction is always disposed.
    /// </summary>
    public void EndUpdate()
    {
      var tran = transaction;
      if(tran != null)
      {
        try
        {
          transaction = null;
          tran.Commit();
        }
        catch(Exception)
        {
          tran.Rollback();
          throw;
        }
        finally
        {
          tran.Dispose();
        }
      }
    }
    #endregion

    #region private
    /*
    * Database Update helpers
    */  
    int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object currentObj)
    {
      return UpdateTableByDataItem(tableName, dataItem, null, currentObj);
    }

    int GetLastInsertRowId()
    {
      // This narrows SQLite's 64-bit row id to int.
      return (int)helper.GetLastInsertRowId();
    }

    /// <summary>
    /// For a newly inserted item, the row id assigned by SQLite is written back to the item only
    /// when at least one row was affected.
    /// </summary>
    int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object originalObj, object currentObj)
    {
      int ret = SqliteHelperHelper.UpdateTableByDataItem(this.helper, tableName, dataItem.ItemState, originalObj, currentObj);
      if((ret > 0) && (dataItem.ItemState == DataItemState.New))
      {
        dataItem.Id = GetLastInsertRowId();
      }
      return  ret;
    }

    #region viber helper
    private int DeleteThread(IViberThread thread)
    {
      // The entity numbers must be known before the table names containing them are formatted
      // below.
      InitPrimarykey();

      if(thread != null)
      {
        helper.ExecuteNonQuery(ViberSql.deleteChat, new SQLiteParameter("@chatid", thread.Id));
        helper.ExecuteNonQuery(ViberSql.deleteChatRole, new SQLiteParameter("@chatid", thread.Id));
        helper.ExecuteNonQuery(ViberSql.deleteChatMsg, new SQLiteParameter("@chatid", thread.Id));
        // The participant join table is named after the Conversation entity number, which
        // InitPrimarykey loaded above.
        var sql = string.Format(ViberSql.deletePhonenumIndexes, conversationSign);
        helper.ExecuteNonQuery(sql, new SQLiteParameter("@chatid", thread.Id));

        // Attachments are deleted by the ids held on the thread's in-memory items, because the
        // message rows holding the attachment ids were already deleted above.
        foreach(var x in thread.Items)
        {
          foreach(var y in x.Attachments)
          {
            helper.ExecuteNonQuery(ViberSql.deleteChatAttachment, new SQLiteParameter("@attachid", y.Id));
          }
        }
      }
      // This always returns 0, whether or not any rows were affected.
      return 0;
    }

    private int DeleteCallLog(ICallItem item)
    {
      // One call entry belongs to a recents line, which keeps a count of its entries. That count
      // is decremented, and the line itself is removed only when its last entry goes. For example,
      // a count of 3 becomes 2, while a count of 1 deletes the line.
      var recentsLine = helper.ExecuteIntScalar(ViberSql.selectRecentsLine, new SQLiteParameter("@id", item.Id));
      var count = helper.ExecuteIntScalar(ViberSql.selectRecentCount, new SQLiteParameter("@id", recentsLine));

      if (count > 1)
      {
        helper.ExecuteNonQuery(ViberSql.updateRecentCount, new SQLiteParameter("@count", count - 1), new SQLiteParameter("@id", recentsLine));
      }
      else
      {
        helper.ExecuteNonQuery(ViberSql.deleteRecentLine, new SQLiteParameter("@id", recentsLine));
      }

      // The entry row is removed last, because the lookup above reads its ZRECENTSLINE value.
      helper.ExecuteNonQuery(ViberSql.deleteRecent, new SQLiteParameter("@id", item.Id));
      return 0;
    }
    #endregion

    private void ClearViber()
    {
      // All entity-numbered table names below depend on these values being loaded first.
      InitPrimarykey();

      // Any failure is logged and swallowed, so the statements before the failing one stay
      // executed and the caller still gets 1 from ClearAll. Inside BeginUpdate/EndUpdate, they are
      // committed with the rest.
      try
      {
        helper.ExecuteNonQuery(ViberSql.clearChat);
        helper.ExecuteNonQuery(ViberSql.clearChatRole);
        helper.ExecuteNonQuery(ViberSql.clearDeleteMsg);
        helper.ExecuteNonQuery(ViberSql.clearMember);
        helper.ExecuteNonQuery(ViberSql.clearMsg);
        helper.ExecuteNonQuery(ViberSql.clearPhonenumber);
        helper.ExecuteNonQuery(ViberSql.clearPhonenumberMap);
        helper.ExecuteNonQuery(ViberSql.clearAttachment);
        helper.ExecuteNonQuery(ViberSql.clearXconver);

        // Each of these tables is named from an entity number, so it is formatted rather than kept
        // as a fixed statement. For example, Attachment = 3 gives "delete from Z_3MESSAGES".
        var sql = string.Format(ViberSql.clearAttachmentSign, attachmentSign);
        helper.ExecuteNonQuery(sql);
        sql = string.Format(ViberSql.clearPhonenumIndexes, conversationSign);
        helper.ExecuteNonQuery(sql);
        sql = string.Format(ViberSql.clearMembersSign, contactSign);
        helper.ExecuteNonQuery(sql);

        helper.ExecuteNonQuery(ViberSql.clearCallLog);
        helper.ExecuteNonQuery(ViberSql.clearCallLogEx);
      }
      catch(Exception ex)
      {
        Loger.WriteLine( "ClearViber exception: ", ex);
      }
    }
    #endregion

    BaseViberAttachmentRecord GetAttachmentRecordFromId(int attachmentid)
    {
      var attachment = helper.ExecuteDataItem<ViberAttachment>(ViberSql.selectViberMsgAttachmentFromAttachmentId, new SQLiteParameter("@id", attachmentid));
      if(attachment != null)
      {
        var attachrecord = new BaseViberAttachmentRecord();
        attachment.Fill(attachrecord);
        return attachrecord;
      }

      return null;
    }

    IEnumerable<ViberChat> QueryThreads()
    {
      return helper.ExecuteDataReader<ViberChat>(ViberSql.selectViberChats);
    }

    IEnumerable<GroupRole> GetChatGroupRoles(int chatid)
    {
      // The entity numbers must be loaded before formatting, or the table name would be built from
      // zero.
      InitPrimarykey();

      // The join table names are built from entity numbers in Z_PRIMARYKEY, so they differ between
      // databases. For example, with Conversation = 5 and Member = 9 the query reads
      // Z_5PHONENUMINDEXES and joins on Z_9PHONENUMINDEXES.
      string sql = string.Format(ViberSql.selectGroupChatsRoles, conversationSign, memberSign);
      return helper.ExecuteDataReader<GroupRole>(sql, new SQLiteParameter("@chatid" , chatid));
    }

  
    void InitPrimarykey()
    {
      // Each entity number is looked up once and cached; a value of zero or below means it is not
      // yet loaded, so a failed or empty lookup is retried on the next call.
      if(conversationSign <= 0)
      {
        conversationSign = helper.ExecuteIntScalar(ViberSql.selectPrimaryKey, new SQLiteParameter("@name" , "Conversation"));
      }

      if(memberSign <= 0)
      {
        memberSign = helper.ExecuteIntScalar(ViberSql.selectPrimaryKey, new SQLiteParameter("@name" , "Member"));
      }

      if(contactSign <= 0)
      {
        contactSign = helper.ExecuteIntScalar(ViberSql.selectPrimaryKey, new SQLiteParameter("@name" , "ABContact"));
      }

      if(attachmentSign <= 0)
      {
        attachmentSign = helper.ExecuteIntScalar(ViberSql.selectPrimaryKey, new SQLiteParameter("@name" , "Attachment"));
      }
    }
    class ViberChat
    {
      [Obfuscation]
      public int id;
      [Obfuscation]
      public int contextnum;
      [Obfuscation]
      public int rolenum;
      [Obfuscation]
      public DateTime modifyTime;
      [Obfuscation]
      public int uid;
      [Obfuscation]
      public string lastmsgtext;
      [Obfuscation]
      public string lastmsgtype;
      [Obfuscation]
      public string groupid;
      [Obfuscation]
      public string name;
      [Obfuscation]
      public string email;
      [Obfuscation]
      public string website;
      [Obfuscation]
      public string iconid;

      /// <summary>
      /// Role 0 marks a one-to-one chat, and any other role marks a group.
      /// </summary>
      public void Fill(BaseViberChatRecord record)
      {
        record.chatName = name;
        record.groupid = groupid;
        record.id = id;
        record.snippet = lastmsgtext;
        record.time = modifyTime;
        record.chatType = (rolenum == 0) ? SmsChatType.SingleChat : SmsChatType.GroupChat;
      }
    }

    class GroupRole
    {
      [Obfuscation]
      public int id;
      [Obfuscation]
      public string name;
      [Obfuscation]
      public string shortname;
      [Obfuscation]
      public string number;
    }

    class ViberMsg
    {
      [Obfuscation]
      public int id;
      [Obfuscation]
      public int chatid;
      [Obfuscation]
      public int callcount;
      [Obfuscation]
      public int callerytype;
      [Obfuscation]
      public int seq;
      [Obfuscation]
      public long token;
      [Obfuscation]
      public int attachmentid;
      [Obfuscation]
      public int userflags;
      [Obfuscation]
      public DateTime createTime;
      [Obfuscation]
      public DateTime modifyTime;
      [Obfuscation]
      public string metadata;
      [Obfuscation]
      public string state;
      [Obfuscation]
      public string systemtype;
      [Obfuscation]
      public string text;
      [Obfuscation]
      public string phonenumber;
      [Obfuscation]
      public string fullname;
      [Obfuscation]
      public string shortname;
      [Obfuscation]
      public string calltype;
      [Obfuscation]
      public int duration;

      /// <summary>
      /// Duration comes from the joined call row, so it is 0 for ordinary messages.
      /// </summary>
      public void Fill(BaseViberMessageRecord record)
      {
        record.id = id;
        record.text = text;
        record.time = createTime;
        record.modifyTime = modifyTime;
        record.number = phonenumber;
        record.contactName = fullname;
        record.attachmentid = attachmentid;
        record.duration = TimeSpan.FromSeconds(duration);
        // sent-status
        if(string.IsNullOrEmpty(phonenumber))
        {
          if(string.Compare(state, "delivered", StringComparison.OrdinalIgnoreCase) == 0)
          {
            record.sendstate = SmsSendState.SentSucceed;
          }
          else if(string.Compare(state, "send", StringComparison.OrdinalIgnoreCase) == 0)
          {
            record.sendstate = SmsSendState.Sending;
          }
        }
        else
        {
          record.sendstate = SmsSendState.Recieved;
        }
        //msgtype discrimination
        switch(systemtype)
        { 
        case "systemRemovedFromGroup":
          record.msgType = MsgType.Notice;
          record.noticeType = MsgNoticeType.KickOut;
          break;
        case "systemMemberAdded":
          record.msgType = MsgType.Notice;
          record.noticeType = MsgNoticeType.Add;
          break;
        case "systemGeneralMessageRemoved":
          record.msgType = MsgType.Alert;
          record.noticeType = MsgNoticeType.Delete;
          break;
        case "systemNameChanged":
          record.msgType = MsgType.Notice;
          record.noticeType = MsgNoticeType.NameChanged;
          break;
        case "systemIconChanged":
          record.msgType = MsgType.Notice;
          record.noticeType = MsgNoticeType.IconChanged;
          break;
        case "formatted":
          break;
        case "rich":
          break;
        case "systemCallLog":
            break;
        default:
          if(!String.IsNullOrEmpty(systemtype) && systemtype.StartsWith("system"))
          {
            record.msgType = MsgType.Notice;
          }
          break;
        }

        record.calltype = CallType.UnDefine;
        // Outgoing calls with zero duration are counted as cancelled. Unlisted call types are
        // classed by their incoming/outgoing/missed prefix, and in that case the ext call type is
        // left unset.
        switch(calltype)
        {
        case "outgoing_viber_with_video":
          record.msgType = MsgType.VideoCall;
          record.extcalltype = ExtCallType.Viber;
          if(duration > 0)
          {
            record.calltype = CallType.CallOut;
          }
          else
          {
            record.calltype = CallType.CancelCallOut;
          }
          break;
        case "outgoing_viber":
          record.msgType = MsgType.AudioCall;
          record.extcalltype = ExtCallType.PhoneCall;
          if(duration > 0)
          {
            record.calltype = CallType.CallOut;
          }
          else
          {
            record.calltype = CallType.CancelCallOut;
          }
          break;
        case "incoming":
          record.msgType = MsgType.AudioCall;
          record.calltype = CallType.CallIn;
          record.extcalltype = ExtCallType.PhoneCall;
          break;
        case "missed":
          record.msgType = MsgType.AudioCall;
          record.calltype =  CallType.MissCall;
          record.extcalltype = ExtCallType.PhoneCall;
          break;
        case "missed_with_video":
          record.msgType = MsgType.VideoCall;
          record.calltype = CallType.MissCall;
          record.extcalltype = ExtCallType.Viber;
          break;
        case "incoming_with_video":
          record.msgType = MsgType.VideoCall;
          record.calltype = CallType.CallIn;
          record.extcalltype = ExtCallType.Viber;
          break;
        default:
          if(!string.IsNullOrEmpty(calltype))
          {
            if(calltype.StartsWith("incoming"))
            {
              record.msgType = MsgType.AudioCall;
              record.calltype = CallType.CallIn;
            }
            else if(calltype.StartsWith("outgoing"))
            {
              record.msgType = MsgType.AudioCall;
              record.calltype = CallType.CallOut;
            }
            else if(calltype.StartsWith("missed"))
            {
              record.msgType = MsgType.AudioCall;
              record.calltype = CallType.MissCall;
            }
          }
          break;
        }
      }
    }

    class ViberAttachment
    {
      [Obfuscation]
      public int id;
      [Obfuscation]
      public int cachepolicy;
      [Obfuscation]
      public int filesize;
      [Obfuscation]
      public int idtype;
      [Obfuscation]
      public int uid;
      [Obfuscation]
      public long seq;
      [Obfuscation]
      public double duration;
      [Obfuscation]
      public string zid;
      [Obfuscation]
      public string filename;
      [Obfuscation]
      public string name;
      [Obfuscation]
      public string photolibraryid;
      [Obfuscation]
      public string picturetype;
      [Obfuscation]
      public string state;
      [Obfuscation]
      public string type;

      /// <summary>
      /// The stored file name is preferred, falling back to the display name. The relative path
      /// under Documents depends on the type and is set only for non-library items, which are
      /// resolved later through the photo database. Stickers and files get their media type from
      /// the MIME type of their extension.
      /// </summary>
      public void Fill(BaseViberAttachmentRecord record)
      {
        record.id = this.id;
        record.fileName = this.filename;
        if(string.IsNullOrEmpty(record.fileName))
        {
          record.fileName = this.name;
        }
        record.title = record.fileName;
        record.fileSize = this.filesize;
        record.duration = TimeSpan.FromSeconds(duration);
        record.extension = UnixPath.GetExtensionWithoutDot(record.fileName);
        record.domain = "AppDomain-com.viber";
        switch(this.type)
        {
        case "audio":
          record.mediaType = MediaType.Audio;
          if(string.IsNullOrEmpty(photolibraryid))
          {
            record.path = UnixPath.Combine("Documents", "VoiceMessages", record.fileName);
          }
          break;
        case "picture":
          record.mediaType = MediaType.Image;
          if(string.IsNullOrEmpty(photolibraryid))
          {
            record.path = UnixPath.Combine("Documents", "PictureMessages", record.fileName);
          }
          break;
        case "sticker":
          record.mediaType = MediaType.AnimatedEmoji;
          break;
        case "instantVideo":
          record.mediaType = MediaType.Video;
          if(string.IsNullOrEmpty(photolibraryid))
          {
            record.path = UnixPath.Combine("Documents", "InstantVideos", record.fileName);
          }
          break;
        case "file":
          if(string.IsNullOrEmpty(photolibraryid))
          {
            record.path = UnixPath.Combine("Documents", "FileMessages", record.fileName);
          }
          break;
        default:
          break;
        }
        // The MIME type is always derived from the extension here, and GetAttachments may override
        // it for camera-roll items.
        record.mimeType = MimeTypes.MimeTypeByExtension(record.extension);
        if(record.mediaType == ZALRELIN.Device.MediaType.Unknow)
        {
          record.mediaType = MediaTypeHelper.MediaTypeByMimeType(record.mimeType);
        }
        record.photolibraryid = photolibraryid;
      }
    }

    class photo
    {
      [Obfuscation]
      public int id;
      [Obfuscation]
      public string directory;
      [Obfuscation]
      public string filename;
      [Obfuscation]
      public string uti;
    }

    class ViberCall
    {
      [Obfuscation]
      public int id;
      [Obfuscation]
      public string name;
      [Obfuscation]
      public string prefixname;
      [Obfuscation]
      public string suffixname;
      [Obfuscation]
      public string contactuid;
      [Obfuscation]
      public int isicon;
      [Obfuscation]
      public int isvibericon;
      [Obfuscation]
      public string number;
      [Obfuscation]
      public DateTime time;
      [Obfuscation]
      public int duration;
      [Obfuscation]
      public string calltype;

      /// <summary>
      /// The contact name is composed only from the main name plus prefix and suffix. The other
      /// name parts are passed empty.
      /// </summary>
      public void Fill(BaseCalllogRecord record)
      {
        record.id = id;
        record.contactName = new ContactName(
          string.Empty,
          name,
          string.Empty,
          string.Empty,
          prefixname,
          suffixname
        ).Full;

        record.number = number;
        record.time = time;
        record.duration = TimeSpan.FromSeconds(duration);
        // The default case classifies unlisted call types by prefix and leaves the ext call type
        // unset.
        record.calltype = CallType.None;
        switch(calltype)
        {
        case "outgoing_viber_with_video":
          record.extcalltype = ExtCallType.Viber;
          if(duration > 0)
          {
            record.calltype = CallType.CallOut;
          }
          else
          {
            record.calltype = CallType.CancelCallOut;
          }
          break;
        case "outgoing_viber":
          record.extcalltype = ExtCallType.PhoneCall;
          if(duration > 0)
          {
            record.calltype = CallType.CallOut;
          }
          else
          {
            record.calltype = CallType.CancelCallOut;
          }
          break;
        case "incoming":
          record.calltype = CallType.CallIn;
          record.extcalltype = ExtCallType.PhoneCall;
          break;
        case "missed":
          record.calltype =  CallType.MissCall;
          record.extcalltype = ExtCallType.PhoneCall;
          break;
        case "missed_with_video":
          record.calltype = CallType.MissCall;
          record.extcalltype = ExtCallType.Viber;
          break;
        case "incoming_with_video":
          record.calltype = CallType.CallIn;
          record.extcalltype = ExtCallType.Viber;
          break;
        default:
          if(calltype.StartsWith("incoming"))
          {
            record.calltype = CallType.CallIn;
          }
          else if(calltype.StartsWith("outgoing"))
          {
            record.calltype = CallType.CallOut;
          }
          else if(calltype.StartsWith("missed"))
          {
            record.calltype = CallType.MissCall;
          }
          break;
        }
      }
    }

    static class ViberSql
    {
      /// <summary>
      /// Dates are stored as seconds from a fixed offset epoch. The constant shifts them to Unix
      /// time before conversion to local time.
      /// </summary>
      public const string selectViberCallLogs = "select b.Z_PK as id, d.ZMAINNAME as name, a.ZPHONENUMBER as number, d.ZPREFIXNAME as prefixname, d.ZSUFFIXNAME as suffixname, DATETIME(b.ZDATE + 978307200, 'unixepoch', 'localtime') as time, b.ZDURATION as duration, b.ZCALLTYPE as calltype, d.ZCONTACTID as contactuid, d.ZCONTACTID as contactuid, d.ZISICON as isicon, d.ZISVIBERICON as isvibericon from ZRECENT as b left join ZRECENTSLINE as a on a.Z_PK = b.ZRECENTSLINE left join ZABCONTACTNUMBER as c on c.ZPHONE = a.ZPHONENUMBER left join ZABCONTACT as d on d.Z_PK = c.ZCONTACT";
      public const string selectViberChats = "select Z_PK as id, ZCONTEXT as contextnum, ZROLE as rolenum, DATETIME(ZDATE + 978307200, 'unixepoch', 'localtime') as modifyTime, ZUID as uid, ZLASTMESSAGETEXT as lastmsgtext, ZLASTMESSAGETYPE as lastmsgtype, ZGROUPID as groupid,  ZNAME as name, ZEMAIL as email, ZWEBSITE as website, ZICONID as iconid from ZCONVERSATION order by ZDATE asc";
      /// <summary>
      /// {0} and {1} are entity numbers from Z_PRIMARYKEY for Conversation and Member.
      /// </summary>
      public const string selectGroupChatsRoles = "select b.ZPHONE as number, c.ZDISPLAYFULLNAME as name, c.ZDISPLAYSHORTNAME as shortname, d.[Z_PK] as id from Z_{0}PHONENUMINDEXES as a  left join ZMEMBER as c on c.Z_PK = a.Z_{1}PHONENUMINDEXES left join ZPHONENUMBER as b on c.Z_PK = b.ZMEMBER left join ZABCONTACT as d on c.ZDISPLAYICONREVISION = d.ZDATAHASH where a.Z_{0}CONVERSATIONS = @chatid";
      public const string selectViberChatsMsg = "select a.Z_PK as id, a.ZCONVERSATION as chatid, a.ZCALLSCOUNT as callcount, a.ZGALLERYTYPE as callerytype, a.ZSEQ as seq, a.ZTOKEN as token, a.ZUID as uid, a.ZATTACHMENT as attachmentid,  DATETIME(a.ZDATE + 978307200, 'unixepoch', 'localtime') as createTime, DATETIME(a.ZSTATEDATE + 978307200, 'unixepoch', 'localtime') as modifyTime, a.ZMETADATA as metadata, a.ZSTATE as state, a.ZSYSTEMTYPE as systemtype, a.ZTEXT as text, a.ZUSERFLAGS as userflags, b.ZPHONE as phonenumber,  c.ZDISPLAYFULLNAME as fullname, c.ZDISPLAYSHORTNAME as shortname, a.ZCALLTYPE as calltype, d.ZDURATION as duration from ZVIBERMESSAGE as a left join ZPHONENUMBER as b on a.ZPHONENUMINDEX = b.Z_PK left join ZMEMBER as c on c.Z_PK = b.ZMEMBER left join ZRECENT as d on a.Z_PK = d.ZCALLLOGMESSAGE where ZCONVERSATION = @chatid order by a.ZSTATEDATE";
      public const string selectViberMsgAttachmentFromAttachmentId = "select Z_PK as id, ZCACHEPOLICY as cachepolicy, ZFILESIZE as filesize, ZIDTYPE as idtype, ZSEQ as seq, ZUID as uid, ZDURATION as duration, ZID as zid,  ZFILENAME as filename, ZNAME as name,  ZPHOTOLIBRARYASSETIDENTIFIER as photolibraryid, ZPICTUREDOODLETYPE as picturetype, ZSTATE as state, ZTYPE as type from ZATTACHMENT where Z_PK = @id";
      public const string selectViberAttachment = "select Z_PK as id, ZCACHEPOLICY as cachepolicy, ZFILESIZE as filesize, ZIDTYPE as idtype, ZSEQ as seq, ZUID as uid, ZDURATION as duration, ZID as zid,  ZFILENAME as filename, ZNAME as name,  ZPHOTOLIBRARYASSETIDENTIFIER as photolibraryid, ZPICTUREDOODLETYPE as picturetype, ZSTATE as state, ZTYPE as type from ZATTACHMENT";
      /// <summary>
      /// This returns the entity number used to name Core Data join tables such as
      /// Z_&lt;n&gt;PHONENUMINDEXES.
      /// </summary>
      public const string selectPrimaryKey = "select Z_ENT from Z_PRIMARYKEY where Z_NAME = @name";
      public const string selectRecentsLine = "select ZRECENTSLINE from ZRECENT where Z_PK = @id";
      public const string selectRecentCount = "select ZCOUNT from ZRECENTSLINE where Z_PK = @id";
      public const string updateRecentCount = "update ZRECENTSLINE set ZCOUNT = @count where Z_PK = @id";
      public const string deleteRecent = "delete from ZRECENT  where Z_PK = @id";
      public const string deleteRecentLine = "delete from ZRECENTSLINE where Z_PK = @id";
      public const string deleteChat = "delete from ZCONVERSATION where Z_PK = @chatid";
      public const string deleteChatRole = "delete from ZCONVERSATIONROLE where ZCONVERSATION = @chatid";
      public const string deleteChatMsg = "delete from ZVIBERMESSAGE where ZCONVERSATION = @chatid";
      public const string deletePhonenumIndexes = "delete from Z_{0}PHONENUMINDEXES where Z_{0}CONVERSATIONS = @chatid";
      public const string deleteChatAttachment = "delete from ZATTACHMENT where Z_PK = @attachid";
      public const string clearAttachment = "delete from ZATTACHMENT";
      public const string clearChat = "delete from ZCONVERSATION";
      public const string clearChatRole = "delete from ZCONVERSATIONROLE";
      public const string clearDeleteMsg = "delete from ZDELETEDVIBERMESSAGE";
      public const string clearMember = "delete from ZMEMBER";
      public const string clearPhonenumber = "delete from ZPHONENUMBER";
      public const string clearPhonenumberMap = "delete from ZPHONENUMBERMAPPING";
      public const string clearMsg = "delete from ZVIBERMESSAGE";
      public const string clearXconver = "delete from ZXCONVERSATIONBOTCONTEXT";
      public const string clearAttachmentSign = "delete from Z_{0}MESSAGES";
      public const string clearPhonenumIndexes = "delete from Z_{0}PHONENUMINDEXES";
      public const string clearMembersSign = "delete from Z_{0}MEMBERS";
      public const string clearCallLog = "delete from ZRECENT";
      public const string clearCallLogEx = "delete from ZRECENTSLINE";
    }
  }
}
