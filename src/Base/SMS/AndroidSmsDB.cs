using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Data.SQLite;
using System.Reflection;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base.SMS
{
	class AndroidSMSDB:IAndroidSMSDB
	{
		class thread
		{
			[Obfuscation]
			public bool isdeleted;
            [Obfuscation]
            public int _id;
            [Obfuscation]
            public long date ;
            [Obfuscation]
            public int message_count;
            [Obfuscation]
            public string recipient_ids;
            [Obfuscation]
            public string snippet ;
            [Obfuscation]
            public int read ;
            [Obfuscation]
            public SmsChatType type ;
			public void Fill(BaseSmsThreadRecord record)
			{
				record.id=_id;
				record.IsRecovered  =isdeleted;
				record.msgcount=message_count;
				record.snippet=snippet.TrimAfter('\0');
				record.read=read!=0;
				record.chatType=type;
				record.time=DateTimeUtils.DateTimeFrom1970M(date);
			}
		}
		
		class canonical_addresses
		{
            [Obfuscation]
            public int _id;
            [Obfuscation]
            public string address ;
        }
        
		class msg
		{
			[Obfuscation]
			public bool isdeleted;
            [Obfuscation]
            public int thread_id;
            [Obfuscation]
            public int _id;
            [Obfuscation]
            public string address;
            [Obfuscation]
            public long date;
            [Obfuscation]
            public int read;
            [Obfuscation]
            public int status;
            [Obfuscation]
            public int type;
            [Obfuscation]
            public string subject;
            [Obfuscation]
            public string body;
            [Obfuscation]
            public string service_center;
            [Obfuscation]
            public int locked;
            public void Fill(BaseSmsRecord record)
			{
				record.id=_id;
				record.thread_id=thread_id;
				record.IsRecovered=isdeleted;
				record.number=address.TrimAfter('\0');
				record.read=read!=0;
				record.subject=subject.TrimAfter('\0');
				record.body=body.TrimAfter('\0');
				record.time=DateTimeUtils.DateTimeFrom1970M(date);
				record.sendstate=(SmsSendState)type;
				record.smstype=SmsType.Msg;
				record.locked=locked!=0;
			}
		}

		string dbPath;
		SqliteHelper helper;
		bool recoverOnly;

		/// <summary>
		/// Grouping and min(isdeleted) collapse rows that repeat the same message, so a copy counts
		/// as deleted only if every copy is deleted; GetItems appends the group, having and order
		/// clauses.
		/// </summary>
		const string selectmsgs="select _id, thread_id, address, [date], read, type, subject, body, service_center, locked, min(isdeleted) as isdeleted from sms where sms.[thread_id]=@thread_id";

		const string selectallthreads="select _id,[date],message_count,recipient_ids,snippet,read,type,min(isdeleted) as isdeleted from threads group by _id,[date],snippet,type order by _id";
		/// <summary>
		/// Same as selectallthreads, but keeps only thread groups whose every row is marked
		/// deleted.
		/// </summary>
		const string selectdeletedthreads="select _id,[date],message_count,recipient_ids,snippet,read,type,min(isdeleted) as isdeleted from threads group by _id,[date],snippet,type having min(isdeleted) order by _id";
		const string selectaddress="select distinct address from canonical_addresses where _id in ({0})";
		const string selectaddress2="select distinct address from sms where thread_id=?";
		public AndroidSMSDB(string dbPath,bool recoverOnly)
		{
			this.dbPath=dbPath;
			this.recoverOnly=recoverOnly;
			helper=new SqliteHelper(dbPath);
		}
		
		public void Dispose()
		{
			helper.Dispose();
		}

		public bool Exists
		{
			get
			{
				return File.Exists(this.dbPath);
			}
		}

		public int ThreadCount
		{
			get
			{
				string sql="select count(*) from threads";
				if(recoverOnly)
				{
					sql+=" where isdeleted";
				}
				return helper.ExecuteIntScalar(sql);

			}
		}
		public int MsgCount
		{
			get
			{
				// Counts rows of the sms table; with recoverOnly only rows marked deleted are
				// counted.
				string sql="select count(*) from sms";
				if(recoverOnly)
				{
					sql+=" where isdeleted";
				}
				return helper.ExecuteIntScalar(sql);

			}
		}
		
		public IEnumerable<BaseSmsThreadRecord> GetThreads()
		{
			return GetThreads(false);
		}
		
		public IEnumerable<BaseSmsThreadRecord> GetThreads(bool recoverOnly)
		{
			// The instance-wide recoverOnly flag cannot be turned off per call; either one being
			// true selects deleted threads only.
			recoverOnly=recoverOnly||this.recoverOnly;
			string sql=selectallthreads;
			if(recoverOnly)
			{
				sql=selectdeletedthreads;
			}
			foreach(var row in helper.ExecuteDataReader<thread>(sql))
			{
				BaseSmsThreadRecord record=new BaseSmsThreadRecord();
				try
				{	
					row.Fill(record);
					// Threads read through the deleted-only query are all flagged recovered,
					// whatever Fill set.
					if(recoverOnly)record.IsRecovered=true;
					if(row.recipient_ids!=null)
					{
						List<string> list=new List<string>();
						// recipient_ids is a space-separated id list; entries that do not parse as
						// integers are dropped, so only numeric ids reach the IN clause built in
						// GetAddress.
						foreach(var s in row.recipient_ids.Split(' '))
						{
							var s1=s.Trim();
							int id;
							if(int.TryParse(s1,out id))
							{
								list.Add(s1);
							}
						}
						// With no usable ids, the addresses are taken from the thread's own sms
						// rows instead.
						if(list.Count>0)
						{
							record.numberInfos.Add( GetAddress(StringUtils.Join(",",list)));
						}
						else
						{
							record.numberInfos.Add( helper.ExecuteList<string>(selectaddress2,new SQLiteParameter("@thead_id",row._id)));
						}
					}				
				}
				catch(Exception ex)
				{
					Loger.Error(ex);
				}			
				yield return record;
			}
		}
		
		IList<string> GetAddress(string ids)
		{
			
			// ids is pasted into the SQL text, not bound; GetThreads passes only comma-joined
			// integers.
			return helper.ExecuteList<string>( string.Format(selectaddress,ids));
			
		}
		
		/// <summary>
		/// Plain SMS rows are yielded first, ordered by date, then the thread's MMS messages with
		/// their parts.
		/// </summary>
		public IEnumerable<AndroidSmsRecord> GetItems(ISmsThread thread)
		{
			string sql=selectmsgs;
			sql+=" group by address, [date], type, subject, body";
			if(recoverOnly)
			{
				sql+=" having min(isdeleted)";
			}
			sql+=" order by date";
			
			foreach(var m in helper.ExecuteDataReader<msg>(sql,
			                                               new  SQLiteParameter("@thread_id",thread.Id)))
			{
				AndroidSmsRecord r=new AndroidSmsRecord();
				m.Fill(r);
				yield return r;
			}
			foreach(var item in GetPDU(thread.Id))
			{
				AndroidSmsRecord r=new AndroidSmsRecord();
				item.Fill(r);
				// Parts are read fully into an array so the record holds them after the reader is
				// gone.
				r.parts=new List<AndroidSmsRecord.parttable>(GetParts(item._id)).ToArray();
				yield return r;
			}
			    
		}

		IEnumerable<AndroidSmsRecord.pdutable> GetPDU(int thread_id)
		{
			// The join brings one row per address, and placeholder addresses are excluded;
			// grouping then folds duplicated rows for the same message and address.
			string sql="select pdu._id, pdu.date, pdu.date_sent, pdu.read, pdu.locked, pdu.ct_t,pdu.sub,pdu.sub_cs, pdu.exp, pdu.m_cls, pdu.m_type, pdu.v, pdu.m_size, pdu.pri, pdu.rr, pdu.d_rpt, pdu.seen, addr.contact_id, addr.address, addr.type, addr.charset, pdu.thread_id, min(pdu.isdeleted) as isdeleted from pdu left join addr on pdu._id=addr.msg_id where addr.address <> 'insert-address-token' and thread_id=@thread_id";
			if(recoverOnly)
			{

				sql+=" and pdu.isdeleted";
			}
			sql+=" group by pdu._id, pdu.date, pdu.m_type, addr.contact_id, addr.address, addr.type";
			sql+=" order by pdu.date";
			return helper.ExecuteDataReader<AndroidSmsRecord.pdutable>(sql,
			                                          new  SQLiteParameter("@thread_id",thread_id));
		}

		IEnumerable<AndroidSmsRecord.parttable> GetParts(int messageId)
		{
			// Parts with the same seq, ct and name are folded into one, keeping the smallest _data
			// path.
			string sql="select _id,seq,ct,name,chset,cd,fn,cid,cl,ctt_s,ctt_t,min(_data) as _data,text,min(isdeleted) as isdeleted from part where mid=@mid";
			if(recoverOnly)
			{
				sql+=" and isdeleted";
			}
			sql+=" group by seq,ct,name";
			return helper.ExecuteDataReader<AndroidSmsRecord.parttable>(sql,
			                                           new SQLiteParameter("@mid",messageId));
		}
	}

	class AndroidSmsRecord:BaseSmsRecord
	{
        [Obfuscation]
        public pdutable pdu;
        [Obfuscation]
        public parttable [] parts;

		public class pdutable
		{
            [Obfuscation]
            public int thread_id;
            [Obfuscation]
            public bool isdeleted;
            [Obfuscation]
            public int _id;
            [Obfuscation]
            public long date;
            [Obfuscation]
            public int read;
            [Obfuscation]
            public int locked;
            [Obfuscation]
            public int contact_id;
            [Obfuscation]
            public string address;
            [Obfuscation]
            public int type;
            [Obfuscation]
            public string ct_t;
            [Obfuscation]
            public string sub;
            [Obfuscation]
            public int sub_cs;
            [Obfuscation, DefaultValue(int.MaxValue)]
            public int exp;
            [Obfuscation]
            public string m_cls;
            [Obfuscation]
            public string m_type;
            [Obfuscation]
            public string v;
            [Obfuscation]
            public int m_size;
            [Obfuscation]
            public int pri;
            [Obfuscation]
            public int rr;
            [Obfuscation]
            public int d_rpt;
            [Obfuscation]
            public int seen;
            /// <summary>
            /// Defaults stand in for columns the query does not set.
            /// </summary>
            public pdutable()
            {
                ct_t="application/vnd.wap.multipart.related";
                m_cls="personal";
                m_type="128";
                v="18";
                pri=129;
                rr=129;
                d_rpt=129;
                    sub_cs = 0;
                    seen = 0;
                    m_size = 0;
            }
            
			public void Fill(AndroidSmsRecord record)
			{
				record.pdu=this;
				record.id=_id;
				record.IsRecovered=isdeleted;
				record.thread_id=thread_id;
				// Unlike the SMS and thread rows, the pdu date is converted as seconds since 1970
				// rather than milliseconds.
				record.time=DateTimeUtils.DateTimeFrom1970(date);
				record.read=read!=0;
				record.locked=locked!=0;
				record.contactid=contact_id;
				record.smstype=SmsType.MMS;;
				record.number=address.TrimAfter('\0');
				record.subject=sub;
				
			}
		}

		public class parttable
		{
            [Obfuscation, DefaultValue(0)]
            public int _id = 0;
            [Obfuscation]
            public bool isdeleted;
            [Obfuscation, DefaultValue(0)]
            public int mid=0;
            [Obfuscation, DefaultValue(0)]
            int _seq=0;
            [Obfuscation, DefaultValue(0)]
            public int seq
            {
                get
                {
                    // The getter ignores the stored value: a part whose ct is "application/smil"
                    // always reports -1, every other part reports 0.
                    if (ct != null && string.Equals(ct.Trim(), "application/smil", StringComparison.OrdinalIgnoreCase))
                    {
                        _seq = -1;
                    }
                    else
                    {
                        _seq = 0;
                    }
                  
                    return _seq;
                }
                set
                {
                    _seq = value;
                }
            }
            [Obfuscation]
            public string ct;
            [Obfuscation]
            public string name;
            [Obfuscation]
            public string chset;
            [Obfuscation]
            public string cd;
            [Obfuscation]
            public string fn;
            [Obfuscation]
            public string cid;
            [Obfuscation]
            public string cl;
            [Obfuscation]
            public string ctt_s;
            [Obfuscation]
            public string ctt_t;
            [Obfuscation]
            public string _data;
            [Obfuscation]
            public string text;
            public parttable()
            {
                chset = "106";
            }
            
        }
	}

	class DBAttachmentRecord
	{
        [Obfuscation]
        public int msg_id;
        [Obfuscation]
        public int id;
        [Obfuscation]
        public string guid;
        [Obfuscation]
        public string name;
        [Obfuscation]
        public string filename;
        [Obfuscation]
        public string mime_type;
        [Obfuscation]
        public long created_date;
        [Obfuscation]
        public long start_date;
        [Obfuscation]
        public int transfer_state;
        [Obfuscation]
        public long total_bytes;
        [Obfuscation]
        public string uti;
        /// <summary>
        /// Builds a text-only attachment whose name holds the text and whose MIME type is
        /// text/plain.
        /// </summary>
        public DBAttachmentRecord(string text)
		{
			// The id is random and not checked for uniqueness against other records.
			id=new Random(Guid.NewGuid().GetHashCode()).Next();
			guid=Guid.NewGuid().ToString().ToUpper();
			mime_type="text/plain";
			name=text;
		}
		
		public DBAttachmentRecord()
		{
			
		}
		
		public void Fill(IBaseIOSSmsItem item,IOSAttachmentRecord record,string smsRootPath,bool useHashFileName)
		{
			record.id=id;
			record.guid=guid;
			if(!string.IsNullOrEmpty(filename))
			{			
				var filepath=System.IO.PathUtils.ReplacePathInvalidChars(filename,' ');
				if(!string.IsNullOrEmpty(name))
				{
					record.title=name;
				}
				else
				{
					record.title=System.IO.UnixPath.GetFileName(filepath);
				}				
				record.fileName=record.title;
				if(!string.IsNullOrEmpty(filename)&&filename.StartsWith("~"))
				{
					// A path starting with "~" is home-relative: the "~" is dropped and the rest
					// placed under "/var/mobile/", after cutting the name to at most 248
					// characters.
					if(filename.Length>248)//dir is 7 bytes
					{
						filename=filename.Substring(0,248);
					}
					record.path=System.IO.UnixPath.Combine("/var/mobile/",filename.Substring(1).TrimStart('/'));
				}
				else
				{
					record.path=filename;
				}
				record.fileSize=total_bytes;
				if(	item.DevicePathToLocalPath(smsRootPath,record.path,useHashFileName,item.SendState==SmsSendState.Send,out record.localpath,out record.localthumb,out record.extension,out record.needFlipPreview))
				{
					// The stored byte count is kept when non-zero; only a zero count is replaced
					// by the length of the local copy, and only if that file exists.
					if(total_bytes==0)
					{
						// A failure reading the local file is traced and leaves fileSize at
						// total_bytes, so one bad path does not stop the attachment from being
						// filled.
						try
						{
							System.IO.FileInfo fi=new System.IO.FileInfo(record.localpath);
							if(fi.Exists)
							{
								record.fileSize=fi.Length;
							}
						}
						catch(Exception ex)
						{
							System.Diagnostics.Trace.WriteLine(ex);
						}
					}
				}
			}
			else
			{
				record.title=name;
				record.fileName=name;
			}
			record.mimeType=mime_type;
			// Created and start dates are counted from 2001, not 1970.
			record.createTime=DateTimeUtils.DateTimeFrom2001(created_date);
			record.modifiedTime=DateTimeUtils.DateTimeFrom2001(start_date);
			// The plugin payload type is chosen only when there is no MIME type, the extension
			// from path mapping is "pluginPayloadAttachment" and a uti is present; otherwise the
			// type comes from the MIME type.
			if(string.IsNullOrEmpty(mime_type) && string.Equals("pluginPayloadAttachment",record.extension) && !string.IsNullOrEmpty(uti))
			{
				record.mediaType=MediaType.pluginPayloadAttachment;
			}
			else
			{
				record.mediaType=MediaTypeHelper.MediaTypeByMimeType(mime_type);
			}
			record.uti = uti;
		}
	}
}
