/*
 * Builds a binary note payload from content bytes, a character count and optional attachment
 * records, then gzips it. CreateCompressedNoteData calls CreateNoteData, which takes one of two
 * paths. With no attachments it uses CreateNoteTextData, which picks CreateNoteDataMore or
 * CreateNoteDataLittle by content size. With attachments it uses CreateNoteAttachmentData, then
 * ModifyNoteDataLengthSign. Each path joins fixed marker arrays with length fields from
 * GetNodeContentLength, written as 7-bit groups, low group first, with bit 7 set on all but the
 * last byte. Since length fields equal the byte counts of what follows them, outer lengths are
 * computed from the finished body and then prepended or patched in. GetTypeSign and
 * CreateAttachmentNode share instance fields, so an instance carries state from one call to the
 * next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;

namespace ZALRELIN.Device.Base
{
    class NoteData
    {
        /// <summary>
        /// Written by CreateNoteAttachmentData for two or more attachments and read back within the
        /// same call.
        /// </summary>
        byte byMoreTwoAttachmentNum1;
        byte byMoreTwoAttachmentNum2;
        /// <summary>
        /// Starts every text-only note; the outer length, then byHeadSignEnd, then the inner length
        /// follow it.
        /// </summary>
        byte[] byHeadSign = new byte[] { 0x08, 0x00, 0x12 };
        byte[] byHeadSignEnd = new byte[] { 0x08, 0x00, 0x10, 0x00, 0x1a };
        /// <summary>
        /// Fixed start of an attachment payload; the bytes at indexes 3-4 and 10-11 are
        /// placeholders that ModifyNoteDataLengthSign overwrites once the whole payload is built.
        /// </summary>
        byte[] byAttachmentTextHeadSign = new byte[] { 0x08, 0x00, 0x12, 0xa3, 0x01, 0x08, 0x00, 0x10, 0x00, 0x1a, 0xDC, 0x01, 0x12 };
        /// <summary>
        /// Index 19 is 0x10 = 16, the 7 bytes after it here plus a one-byte character count plus
        /// the first 8 bytes of byTextEnd; CreateNoteDataMore raises it in a copy when the count
        /// takes more bytes.
        /// </summary>
        byte[] byTextMiddle = new byte[] { 0x1a, 0x10, 0x0a, 0x04, 0x08, 0x00, 0x10, 0x00, 0x10, 0x00, 0x1a, 0x04, 0x08, 0x00, 0x10, 0x00, 0x28, 0x01, 0x1a, 0x10, 0x0a, 0x04, 0x08, 0x01, 0x10, 0x00, 0x10 };
        byte[] byTextEnd = new byte[] {0x1a, 0x04, 0x08, 0x01, 0x10, 0x00, 0x28, 0x02, 0x1a, 0x16, 0x0a, 0x08, 0x08, 0x00, 0x10, 0xff, 0xff, 0xff, 0xff, 0x0f, 0x10, 0x00, 0x1a, 0x08, 0x08, 0x00, 0x10, 0xff, 0xff, 0xff, 0xff, 0x0f, 0x22 };


        /// <summary>
        /// Seventeen bytes inserted only by CreateNoteDataLittle, after the a1c marker.
        /// </summary>
        byte[] byCheckSign = new byte[] { 0x10, 0xab, 0x50, 0x17, 0xc3, 0x03, 0xff, 0x43, 0x52, 0xb3, 0x82, 0x0a, 0xda, 0xfb, 0x12, 0x8e, 0xf8 };
        /// <summary>
        /// For two or more attachments this array is followed by the Num1 byte, then
        /// byMoreTwoAttachmentTextEnd2, then the Num2 byte.
        /// </summary>
        byte[] byMoreTwoAttachmentTextEnd1 = new byte[] { 0x1a, 0x10, 0x0a, 0x04, 0x08, 0x00, 0x10, 0x00, 0x10, 0x00, 0x1a, 0x04, 0x08, 0x00, 0x10, 0x00, 0x28, 0x01, 0x1a, 0x10, 0x0a, 0x04, 0x08, 0x01, 0x10, 0x00, 0x10, 0x02, 0x1a, 0x04, 0x08, 0x01, 0x10, 0x00, 0x28, 0x02, 0x1a, 0x10, 0x0a, 0x04, 0x08, 0x02, 0x10, 0x01, 0x10 };
        byte[] byMoreTwoAttachmentTextEnd2 = new byte[] { 0x1a, 0x04, 0x08, 0x02, 0x10, 0x00, 0x28, 0x03, 0x1a, 0x16, 0x0a, 0x08, 0x08, 0x00, 0x10, 0xff, 0xff, 0xff, 0xff, 0x0f, 0x10, 0x00, 0x1a, 0x08, 0x08, 0x00, 0x10, 0xff, 0xff, 0xff, 0xff, 0x0f, 0x22, 0x38, 0x0a, 0x1a, 0x0a, 0x10, 0x0a, 0xf7, 0xbc, 0x12, 0x21, 0xd5, 0x49, 0xbc, 0xb9, 0x08, 0x72, 0x66, 0x98, 0x2c, 0xf6, 0x53, 0x12, 0x02, 0x08, 0x02, 0x12, 0x02, 0x08, 0x01, 0x0a, 0x1a, 0x0a, 0x10, 0xc0, 0xb8, 0xae, 0xb3, 0xf7, 0x70, 0x40, 0xec, 0xb8, 0x2f, 0xcc, 0x4c, 0x88, 0x3a, 0x6f, 0xa1, 0x12, 0x02, 0x08 };

        /// <summary>
        /// Single-attachment tails: this one serves any type other than a QuickTime movie, and
        /// byOneMoviceTextEnd serves a movie; the choice is a case-insensitive substring test on
        /// utitype.
        /// </summary>
        byte[] byOneImageTextEnd = new byte[] { 0x1a, 0x10, 0x0a, 0x04, 0x08, 0x00, 0x10, 0x00, 0x10, 0x00, 0x1a, 0x04, 0x08, 0x00, 0x10, 0x00, 0x28, 0x01, 0x1a, 0x10, 0x0a, 0x04, 0x08, 0x01, 0x10, 0x02, 0x10, 0x01, 0x1a, 0x04, 0x08, 0x01, 0x10, 0x00, 0x28, 0x02, 0x1a, 0x12, 0x0a, 0x04, 0x08, 0x01, 0x10, 0x00, 0x10, 0x02, 0x1a, 0x04, 0x08, 0x01, 0x10, 0x08, 0x20, 0x01, 0x28, 0x03, 0x1a, 0x10, 0x0a, 0x04, 0x08, 0x01, 0x10, 0x03, 0x10, 0x0b, 0x1a, 0x04, 0x08, 0x01, 0x10, 0x00, 0x28, 0x04, 0x1a, 0x16, 0x0a, 0x08, 0x08, 0x00, 0x10, 0xff, 0xff, 0xff, 0xff, 0x0f, 0x10, 0x00, 0x1a, 0x08, 0x08, 0x00, 0x10, 0xff, 0xff, 0xff, 0xff, 0x0f, 0x22, 0x1c, 0x0a, 0x1a, 0x0a, 0x10, 0xdf, 0x20, 0x57, 0xe4, 0x5b, 0x1a, 0x4b, 0x30, 0xab, 0xd2, 0x2c, 0x15, 0x81, 0x11, 0xd8, 0xdd, 0x12, 0x02, 0x08, 0x0e, 0x12, 0x02, 0x08, 0x09 };

        byte[] byOneMoviceTextEnd = new byte[] { 0x1a, 0x10, 0x0a, 0x04, 0x08, 0x00, 0x10, 0x00, 0x10, 0x00, 0x1a, 0x04, 0x08, 0x00, 0x10, 0x00, 0x28, 0x01, 0x1a, 0x10, 0x0a, 0x04, 0x08, 0x01, 0x10, 0x00, 0x10, 0x0c, 0x1a, 0x04, 0x08, 0x01, 0x10, 0x00, 0x28, 0x02, 0x1a, 0x16, 0x0a, 0x08, 0x08, 0x00, 0x10, 0xff, 0xff, 0xff, 0xff, 0x0f, 0x10, 0x00, 0x1a, 0x08, 0x08, 0x00, 0x10, 0xff, 0xff, 0xff, 0xff, 0x0f, 0x22, 0x1c, 0x0a, 0x1a, 0x0a, 0x10, 0x87, 0x43, 0x44, 0x49, 0x5e, 0xd8, 0x4b, 0x79, 0xb8, 0xd1, 0x3e, 0x37, 0x88, 0x04, 0xf0, 0x7c, 0x12, 0x02, 0x08, 0x0c, 0x12, 0x02, 0x08, 0x01 };

        /// <summary>
        /// Appended after each attachment type sign, after the multi-attachment tail and at the end
        /// of each text body.
        /// </summary>
        byte[] byMiddleEnd = new byte[] { 0x12, 0x02, 0x18, 0x01 };
        /// <summary>
        /// GetTypeSign replaces this for every attachment node, so its initial value is never read.
        /// </summary>
        byte[] byTypeSign = new byte[] { 0x2a, 0x06, 0x08, 0x0a };
        /// <summary>
        /// Also reset by every GetTypeSign call: to 0x62 0x41 0x0a for movies, and back to this
        /// default for all other types.
        /// </summary>
        byte[] byAttachmentUidSign = new byte[] { 0x62, 0x33, 0x0a };

        /// <summary>
        /// Ends each attachment node; it differs only in its fourth byte from the separator that
        /// CreateNoteAttachmentData adds when bHaveText is true.
        /// </summary>
        byte[] byNodeEnd = new byte[] { 0x2a, 0x06, 0x08, 0x01, 0x12, 0x02, 0x18, 0x01 };
        public NoteData()
        {
        }

        /// <summary>
        /// 创建加密的备忘录数据
        /// </summary>
        /// <param name="bHaveText">是否有文本内容</param>
        /// <param name="folderid">备忘录文件夹ID</param>
        /// <param name="byContext">备忘录内容</param>
        /// <param name="contextstrlen">备忘录字符长度</param>
        /// <param name="attachments">备忘录附件列表</param>
        /// <returns></returns>
        public byte[] CreateCompressedNoteData(bool bHaveText, int folderid, byte[] byContext, int contextstrlen, ICollection<BaseIOSNoteAttachmentRecord> attachments)
        {
            // Length fields must be final before this point, because the whole result is gzipped;
            // with no attachments and null content the uncompressed data is empty, so the result
            // is a gzip of zero bytes.
            byte[] notedata = CreateNoteData(bHaveText, folderid, byContext, contextstrlen, attachments);

            notedata = CompressGZip(notedata);
            return notedata;
        }

        /// <summary>
        /// 使用GZip压缩
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private byte[] CompressGZip(byte[] data)
        {
            // Produces a standard gzip container of data; a null data throws at data.Length.
            using (MemoryStream outms = new MemoryStream())
            {
                // leaveOpen keeps outms open when the gzip stream is disposed, so the array is taken
                // from a stream this method still owns.
                using (GZipStream zip = new GZipStream(outms, CompressionMode.Compress, true))
                {
                    zip.Write(data, 0, data.Length);
                }
                // Disposing the gzip stream wrote the remaining deflate data and the gzip trailer;
                // reading outms before that would give a truncated stream.
                return outms.ToArray();
            }
        }
        /// <summary>
        /// 压缩
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private byte[] Compress(byte[] input)
        {
            // Gives the same gzip output as CompressGZip, but lets the gzip stream close result;
            // ToArray still returns the contents of a closed MemoryStream.
            using (var result = new MemoryStream())
            {
                using (GZipStream compressionStream = new GZipStream(result,CompressionMode.Compress))
                {
                    compressionStream.Write(input, 0, input.Length);
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Empty but non-null content with no attachments still goes through CreateNoteTextData and
        /// gets a full text layout; only null content yields an empty array.
        /// </summary>
        private byte[] CreateNoteData(bool bHaveText,int folderid, byte[] byContext, int contextstrlen,ICollection<BaseIOSNoteAttachmentRecord> attachments)
        {
            bool bHaveAttachment = false;
            List<byte> arrnotedata = new List<byte>();
            if (attachments == null || attachments.Count <= 0)
            {
                if (byContext != null)
                {
                    arrnotedata.AddRange(CreateNoteTextData(byContext, contextstrlen));
                }
            }
            else
            {
                List<byte> arrattachmentdata = new List<byte>();
                // The attachment text is the content bytes, one 0x0a, then the 4-byte att group
                // once per attachment; for example, 5 content bytes and 2 attachments give 5 + 1 +
                // 8 = 14 bytes.
                if (byContext != null && byContext.Length != 0)
                {
                    arrattachmentdata.AddRange(byContext);
                }
                arrattachmentdata.Add(0x0a);
                byte[] att = new byte[] { 0xef, 0xbf, 0xbc , 0x0a };
                for (int i = 0; i < attachments.Count; i++)
                {
                    arrattachmentdata.AddRange(att);
                }

                // Content bytes are included here whenever they are non-empty; bHaveText only
                // controls the separator that CreateNoteAttachmentData appends.
                arrnotedata.AddRange(CreateNoteAttachmentData(bHaveText,arrattachmentdata.ToArray(), attachments));
                bHaveAttachment = true;
            }
            // Only the attachment payload is patched afterwards; the text builders compute their
            // header lengths before prepending them.
            if (bHaveAttachment)
            {
                ModifyNoteDataLengthSign(arrnotedata, bHaveAttachment);
            }
            return arrnotedata.ToArray();
        }


        /// <summary>
        /// For example, 200 gives [0xC8, 0x01], 300 gives [0xAC, 0x02] and 20000 gives [0xA0, 0x9C,
        /// 0x01]. bHaveAttachment forces at least two bytes, so 5 gives [0x05, 0x01]. With NoteData
        /// the returned value is reduced by 6, 7 or 8, depending on how many bytes the field takes.
        /// </summary>
        public static List<byte> GetNodeContentLength(int datalen, bool NoteData = false, bool bHaveAttachment = false)
        {
            List<byte> lencont = new List<byte>();
            int num1 = 0;
            int num2 = 0;
            int num3 = datalen;
            if (datalen >= 128 | bHaveAttachment)
            {
                if (datalen >= 256)
                {
                    do
                    {
                        // num1 is twice num3 / 256, plus 1 when num3 % 256 is 128 or more, so it
                        // already holds the bit that bit 7 of num3 contributes to the next group.
                        // When that bit is clear, the else branch sets bit 7 on the low byte
                        // instead. For example, 400 gives num2 144 and num1 3, and 300 gives num2
                        // 172 and num1 2.
                        num1 = (num3 / 256) * 2;
                        num2 = num3 % 256;
                        if (num2 >= 128)
                        {
                            num1 += 1;
                        }
                        else
                        {
                            num2 = (num3 + 128) % 256;
                        }
                        lencont.Add((byte)(num2));
                        if (num1 < 256)
                        {
                            lencont.Add((byte)(num1));
                            // A num1 from 128 to 255 needs one more group, which is always 1; for
                            // example, 20000 writes 156 and then 0x01.
                            if (num1 >= 128)
                            {
                                lencont.Add((byte)(1));
                            }
                        }
                        num3 = num1;
                    } while (num1 >= 256);
                }
                else
                {
                    // A value from 128 to 255 already has bit 7 set, so the byte itself plus a
                    // 0x01 group encodes it, for example 200 gives [200, 1].
                    lencont.Add((byte)(datalen));
                    lencont.Add((byte)(1));
                }
                // With NoteData, the length is reduced by 8 for sequences longer than two bytes,
                // otherwise by 7, and written over the same bytes, seven bits each, so a borrow
                // reaches the higher bytes. This gives the inner length field that follows the
                // head markers.
                if (NoteData)
                {
                    if (lencont.Count > 2)
                    {
                        num2 = datalen - 8;
                    }
                    else
                    {
                        num2 = datalen - 7;
                    }

                    // Example: datalen 200 gives lencont [200, 1] and num2 193, which is rewritten
                    // as [0xC1, 0x01].
                    for (int i = 0; i < lencont.Count; i++, num2 /= 128)
                    {
                        lencont[i] = (byte)(num2 % 128 + (i < lencont.Count - 1 ? 128 : 0));
                    }
                }
            }
            else
            {
                if (NoteData)
                {
                    // Under 128 the field is a single byte and the overhead is 6, so 100 gives 94.
                    datalen = datalen - 6;
                    lencont.Add((byte)(datalen));
                }
                else {
                    lencont.Add((byte)(datalen));
                }
                
                
            }


            return lencont;
        }

        /// <summary>
        /// Works in place and never changes the list size. With bAttachment, num3 = Count - 5,
        /// which equals the number of bytes after index 4, and num3 - 7 equals the number of bytes
        /// after index 11. Lists of 13 bytes or fewer are left unchanged.
        /// </summary>
        void ModifyNoteDataLengthSign(List<byte> notedata, bool bAttachment)
        {
            if (notedata != null && notedata.Count > 13)
            {
                int num3 = notedata.Count - 4;
                if (bAttachment)
                {
                    num3 -= 1;
                }


                // Exactly two bytes are written at each position; for example, Count 500 gives
                // num3 495, bytes 3-4 become [0xEF, 0x03] and bytes 10-11 become [0xE8, 0x03].
                if (num3 >= 256)
                {
                    int num1 = (num3 / 256) * 2;
                    int num2 = num3 % 256;
                    if (num2 >= 128)
                    {
                        num1 += 1;
                    }
                    else
                    {
                        num2 = (num3 + 128) % 256;
                    }

                    notedata[3] = (byte)(num2);
                    notedata[4] =  (byte)(num1);
                    notedata[10] = (byte)((num3 - 7) % 128 + 128);
                    notedata[11] = (byte)((num3 - 7) / 128);
                }
                else
                {
                    // Below 256 only index 3 and a single inner byte are written; index 4 and
                    // index 11 keep the 0x01 values from byAttachmentTextHeadSign.
                    notedata[3] = (byte)(num3);
                    if (bAttachment)
                    {
                        notedata[10] = (byte)(num3 - 7);
                    }
                    else
                    {
                        notedata[9] = (byte)(num3 - 6);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Layout: head sign, length of bytext, bytext, a tail chosen by attachment count, an
        /// optional separator, then one node per attachment in collection order. The bytext length
        /// is encoded without the forced two-byte mode, so it is one byte when under 128.
        /// </summary>
        byte[] CreateNoteAttachmentData(bool bHaveText, byte[] bytext, ICollection<BaseIOSNoteAttachmentRecord> attachments)
        {
            List<byte> arrnoteattachmentdata = new List<byte>();
            arrnoteattachmentdata.AddRange(byAttachmentTextHeadSign);
            arrnoteattachmentdata.AddRange(GetNodeContentLength(bytext.Length, false, false));
            arrnoteattachmentdata.AddRange(bytext);


            if (attachments.Count == 1)
            {
                // With exactly one attachment, only that item decides the tail, and break leaves
                // right after it.
                foreach (BaseIOSNoteAttachmentRecord item in attachments)
                {
                    if (item.utitype.ToLower().Contains("com.apple.quicktime-movie"))
                    {
                        arrnoteattachmentdata.AddRange(byOneMoviceTextEnd);
                    }
                    else
                    {
                        arrnoteattachmentdata.AddRange(byOneImageTextEnd);
                    }
                    break;
                } 
            }
            else
            {
                // For example, 3 attachments give Num1 = 4 and Num2 = 5; both are byte casts, so
                // they wrap for large counts.
                byMoreTwoAttachmentNum1 = (byte)(attachments.Count - 1);
                byMoreTwoAttachmentNum1 = (byte)(byMoreTwoAttachmentNum1 * 2);
                byMoreTwoAttachmentNum2 = (byte)(byMoreTwoAttachmentNum1 + 1);
                arrnoteattachmentdata.AddRange(byMoreTwoAttachmentTextEnd1);
                arrnoteattachmentdata.Add(byMoreTwoAttachmentNum1);
                arrnoteattachmentdata.AddRange(byMoreTwoAttachmentTextEnd2);
                arrnoteattachmentdata.Add(byMoreTwoAttachmentNum2);
                arrnoteattachmentdata.AddRange(byMiddleEnd);
            }
            if (bHaveText)
            {
                byte[] transa32bytes = new byte[] { 0x2a, 0x06, 0x08, 0x0a, 0x12, 0x02, 0x18, 0x01 };
                arrnoteattachmentdata.AddRange(transa32bytes);
            }
            // Nodes are appended in the collection's enumeration order.
            foreach (BaseIOSNoteAttachmentRecord item in attachments)
            {
                arrnoteattachmentdata.AddRange(CreateAttachmentNode(item));
            }
            return arrnoteattachmentdata.ToArray();
        }
         /// <summary>
         /// Node layout: type sign, byMiddleEnd, uid sign, uid length, uid in UTF-8, 0x12, utitype
         /// length, utitype in UTF-8, byNodeEnd. GetTypeSign must run first, because it also resets
         /// byAttachmentUidSign, which is read two steps later.
         /// </summary>
         byte[] CreateAttachmentNode(BaseIOSNoteAttachmentRecord item)
         {
             List<byte> arrattachmentnode = new List<byte>();
             byTypeSign = GetTypeSign(item.utitype);
             arrattachmentnode.AddRange(byTypeSign);
             arrattachmentnode.AddRange(byMiddleEnd);
             arrattachmentnode.AddRange(byAttachmentUidSign);
             // Both length bytes are character counts cast to byte, so they equal the UTF-8 byte
             // counts only for ASCII strings under 256 characters.
             byte uidlen = (byte)(item.uid.Length);
             arrattachmentnode.Add(uidlen);
             byte[] bytuid = Encoding.UTF8.GetBytes(item.uid); 
             arrattachmentnode.AddRange(bytuid);
             byte attbyte = 0x12;
             arrattachmentnode.Add(attbyte);
             byte uttlen = (byte)(item.utitype.Length);
             arrattachmentnode.Add(uttlen);
             byte[] bytutt = Encoding.UTF8.GetBytes(item.utitype);
             arrattachmentnode.AddRange(bytutt);
             arrattachmentnode.AddRange(byNodeEnd);
             return arrattachmentnode.ToArray();
         }

         /// <summary>
         /// Case-insensitive substring tests run in order and the first match wins. A type that
         /// matches none keeps the default set at the top, which is the same as the JPEG sign. A
         /// null utitype throws on ToLower.
         /// </summary>
         byte[] GetTypeSign(string utitype)
         {
             byTypeSign = new byte[] { 0x2a, 0x3b, 0x08, 0x01 };
             byAttachmentUidSign = new byte[] { 0x62, 0x33, 0x0a };
             if (utitype.ToLower().Contains("public.png") || utitype.ToLower().Contains("public.url"))
             {
                 byTypeSign = new byte[] { 0x2a, 0x3a, 0x08, 0x01 };
             }
             else if (utitype.ToLower().Contains("public.jpeg"))
             {
                 byTypeSign = new byte[] { 0x2a, 0x3b, 0x08, 0x01 };
             }
             else if (utitype.ToLower().Contains("com.apple.notes.sketch"))
             {
                 byTypeSign = new byte[] { 0x2a, 0x42, 0x08, 0x01 };
             }
             else if (utitype.ToLower().Contains("com.apple.notes.gallery"))
             {
                 byTypeSign = new byte[] { 0x2a, 0x43, 0x08, 0x01 };
             }
             else if (utitype.ToLower().Contains("com.apple.notes.table"))
             {
                 byTypeSign = new byte[] { 0x2a, 0x45, 0x08, 0x01 };
             }
             else if (utitype.ToLower().Contains("com.apple.quicktime-movie"))
             {
                 byTypeSign = new byte[] { 0x2a, 0x49, 0x08, 0x01 };
                 byAttachmentUidSign = new byte[] { 0x62, 0x41, 0x0a };
             }

             return byTypeSign;
         }

        /// <summary>
        /// Used for content of 128 bytes or more. It builds the body first, then prepends
        /// byHeadSign, the outer length, byHeadSignEnd and the inner length. Several length bytes
        /// in the body grow by one for each extra byte of lenstr, hence the three size cases.
        /// </summary>
        byte[] CreateNoteDataMore(byte[] byContext, int contextstrlen)
        {
            List<byte> notedata = new List<byte>();
            List<byte> arrnotecontext = new List<byte>();
            List<byte> lencont = GetNodeContentLength(byContext.Length,false,false);
            List<byte> lenstr = GetNodeContentLength(contextstrlen,false,false);
 
            byte[] btwo1 = new byte[] { 0x12, 0x02, 0x08, 0x01 }; ;
            byte[] btwo2= new byte[] { 0x12, 0x02, 0x08, 0x02};

            // The second byte equals the bytes that follow through byMiddleEnd: 0x06 = 1 (0x08) +
            // 1 (lenstr) + 4 for a one-byte lenstr; 0x07 and 0x08 cover two- and three-byte
            // lenstr.
            byte[] byfourasa3b = new byte[] { 0x2a, 0x06, 0x08 };
            byte[] byfourasa3c = new byte[] { 0x2a, 0x07, 0x08 };
            byte[] byfourasa3d = new byte[] { 0x2a, 0x08, 0x08 }; 


            // The second byte equals 0x08 plus the lenstr bytes: 2, 3 or 4.
            byte[] bytwo2 = new byte[] { 0x12, 0x02, 0x08 }; 
            byte[] bytwo3 = new byte[] { 0x12, 0x03, 0x08 };
            byte[] byfour4 = new byte[] { 0x12, 0x04, 0x08 };
             
            // For a one-byte lenstr, 0x1c = 28 = 3 + 17 (value) + 3 (bytwo2) + 1 (lenstr) + 4
            // (btwo1), and 0x1a = 26 counts from after itself in the same way. The d and e
            // variants add one per extra lenstr byte.
            byte[] a1c = new byte[] { 0x1c, 0x0a, 0x1a, 0x0a };
            byte[] a1d = new byte[] { 0x1d, 0x0a, 0x1b, 0x0a };
            byte[] a1e = new byte[] { 0x1e, 0x0a, 0x1c, 0x0a };


            byte[] byvalue1 = new byte[] { 0x10, 0x2C, 0x79, 0x23, 0xEE, 0x5C, 0x26, 0x41, 0x2D, 0xBD, 0x5D, 0x49, 0x5A, 0xC2, 0x81, 0xEA, 0xD9 };
            byte[] byvalue2 = new byte[] { 0x10, 0xA7, 0xFA, 0xD0, 0x47, 0xBD, 0xCD, 0x42, 0xCB, 0xB7, 0x73, 0x68, 0x9E, 0xD3, 0x77, 0x72, 0xDF };

            byte[] byvalue3 = new byte[] { 0x10, 0x11, 0x7E, 0xDD, 0x8D, 0x0F, 0x55, 0x4D, 0x27, 0xB5, 0x36, 0x0E, 0x77, 0xC7, 0x9C, 0x46, 0x88 };
       

            notedata.Add(0x12);
            notedata.AddRange(lencont);
            notedata.AddRange(byContext);
            // The string-length size (1 to 3 bytes) selects the value written into a copy of
            // byTextMiddle, so the instance's later notes start from the unchanged field.
            byte[] textMiddle = (byte[])byTextMiddle.Clone();
            if (lenstr.Count > 2)
            {
                textMiddle[19] = 0x12;
            }
            else if (lenstr.Count > 1)
            {
                textMiddle[19] = 0x11;
            }
            notedata.AddRange(textMiddle);//插入开始
            notedata.AddRange(lenstr);//插入长度
            notedata.AddRange(byTextEnd);//插入文本结尾
            // The same three lenstr sizes select the marker, the 17-byte value and the prefix
            // written before lenstr appears a second time.
            if (lenstr.Count > 2)
            {
                notedata.AddRange(a1e);
                notedata.AddRange(byvalue3);
                notedata.AddRange(byfour4);
            }
            else if (lenstr.Count > 1)
            {
                notedata.AddRange(a1d);
                // With a two-byte character count, content over 1024 bytes switches to byvalue2
                // here and to btwo2 below.
                if (byContext.Length > 1024)
                {
                    notedata.AddRange(byvalue2);
                }
                else
                {
                    notedata.AddRange(byvalue1); 
                }
                notedata.AddRange(bytwo3);
            }
            else
            {
                notedata.AddRange(a1c);
                notedata.AddRange(byvalue1);
                notedata.AddRange(bytwo2);
            }
           
            notedata.AddRange(lenstr);
            if (lenstr.Count > 2)
            {
                notedata.AddRange(btwo1);
            }
            else if (byContext.Length > 1024)
            {
                notedata.AddRange(btwo2);
            }
            else
            {
                notedata.AddRange(btwo1);
            }
            if (lenstr.Count >2)
            {
                notedata.AddRange(byfourasa3d);
            }
            else if (lenstr.Count > 1)
            {
                notedata.AddRange(byfourasa3c);
            }
            else
            {
                notedata.AddRange(byfourasa3b);
            }
            notedata.AddRange(lenstr);
            notedata.AddRange(byMiddleEnd);//插入结尾
            // Count + 3 + 5 - 4 = Count + 4; since the content alone is at least 128 bytes, the
            // branch below always runs here. That gives Count + 7, which equals byHeadSignEnd (5)
            // plus a two-byte inner length plus the body, or Count + 8 with a three-byte lenstr.
            int little9len = notedata.Count + byHeadSign.Length + byHeadSignEnd.Length;
            little9len = little9len - 4;
            if (little9len >= 128)
            {
                little9len = little9len + 4;
                little9len = little9len - 1;
                if (lenstr.Count > 2)
                {
                    little9len = little9len + ((lenstr.Count - 2) * 2); 
                    little9len = little9len - 1;
                }
            }
            // For example, a 300-byte body gives little9len 307, which is encoded in two bytes,
            // and the NoteData call returns 307 - 7 = 300, the body length.
            List<byte> lennotedatalist = GetNodeContentLength(little9len,false,false);
            List<byte> lennotedatatwo = GetNodeContentLength(little9len, true,false);
           
            arrnotecontext.AddRange(byHeadSign);
            arrnotecontext.AddRange(lennotedatalist);
            arrnotecontext.AddRange(byHeadSignEnd);
            arrnotecontext.AddRange(lennotedatatwo);
            arrnotecontext.AddRange(notedata);


            return arrnotecontext.ToArray();

        }

        /// <summary>
        /// Used for content under 128 bytes. It keeps the same header scheme as CreateNoteDataMore,
        /// but its body markers (unchanged byTextMiddle, a1c, bytwo2, byfourasa3b) are the values
        /// CreateNoteDataMore uses for a one-byte lenstr.
        /// </summary>
        byte[] CreateNoteDataLittle(byte[] byContext, int contextstrlen)
        {
            List<byte> notedata = new List<byte>();
            List<byte> arrnotecontext = new List<byte>();
            List<byte> lencont = GetNodeContentLength(byContext.Length,false,false);
            List<byte> lenstr = GetNodeContentLength(contextstrlen,false, false);
            byte[] btwo1 = new byte[] { 0x12, 0x02, 0x08, 0x01 }; ;//末尾数据N个字符 1一个去前
            byte[] byfourasa3b = new byte[] { 0x2a, 0x06, 0x08 };//末尾数据1行字符 
            byte[] a1c = new byte[] { 0x1c, 0x0a, 0x1a, 0x0a };
            byte[] bytwo2 = new byte[] { 0x12, 0x02, 0x08 };
            
           
        
            notedata.Add(0x12);
            notedata.AddRange(lencont);
            notedata.AddRange(byContext);
            notedata.AddRange(byTextMiddle);//插入开始
            notedata.AddRange(lenstr);//插入长度
            notedata.AddRange(byTextEnd);//插入文本结尾
            notedata.AddRange(a1c);
            notedata.AddRange(byCheckSign);//校验数据
            notedata.AddRange(bytwo2);

            notedata.AddRange(lenstr);
            notedata.AddRange(btwo1);
            notedata.AddRange(byfourasa3b);
            notedata.AddRange(lenstr);
            notedata.AddRange(byMiddleEnd);//插入结尾
            // Count + 10 - 4 = Count + 6, which equals byHeadSignEnd (5) plus a one-byte inner
            // length plus the body; at 128 or more it becomes Count + 7 to allow for a two-byte
            // inner field. For example, a 100-byte body gives 106 with inner 100, and a 130-byte
            // body gives 137 with inner 130.
            int little7len = notedata.Count + byHeadSign.Length + byHeadSignEnd.Length + 2;
            little7len = little7len - 4;
            if (little7len >=128)
            {
                little7len = little7len + 2;
                little7len = little7len - 1;
            }
            List<byte> lennotedatalist = GetNodeContentLength(little7len,false,false);
            List<byte> lennotedatatwo = GetNodeContentLength(little7len,true, false);
           
            arrnotecontext.AddRange(byHeadSign);
            arrnotecontext.AddRange(lennotedatalist);
            arrnotecontext.AddRange(byHeadSignEnd);
            arrnotecontext.AddRange(lennotedatatwo);
            arrnotecontext.AddRange(notedata);


            return arrnotecontext.ToArray();
        }

        /// <summary>
        /// lencont has more than one byte exactly when byContext.Length is 128 or more, and that is
        /// what selects CreateNoteDataMore.
        /// </summary>
        byte[] CreateNoteTextData(byte[] byContext,int contextstrlen)
        {
            List<byte> notedata = new List<byte>();

            List<byte> lencont = GetNodeContentLength(byContext.Length,false,false);
            if (lencont.Count > 1)
            {
                notedata.AddRange(CreateNoteDataMore(byContext, contextstrlen));
            }
            else
            {
                notedata.AddRange(CreateNoteDataLittle(byContext, contextstrlen));
            }
            return notedata.ToArray();
        }

        
    
    }
}
