using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Collections.Generic;

using ZALRELIN.Common;

namespace ZALRELIN.Device.Base.SMS
{
    #region Class IOSSMSDBGeneral
    internal static class IOSSMSDBGeneral
    {
        #region Constants
        /// <summary>
        /// This is the root folder on all iOS devices for the data written by mobile users.
        /// </summary>
        public const string VarMobilePath = "/var/mobile/";
        /// <summary>
        /// This path will contain a folder sms is need for SMS messages.
        /// </summary>
        public const string VarMobileLibraryPath = "/var/mobile/Library/";
        /// <summary>
        /// This is the root folder on all iOS devices for the SMS messages.
        /// </summary>
        public const string VarSMSRootPath = "/var/mobile/Library/SMS/";
        /// <summary>
        /// In this folder iTunes storess the attachments.
        /// In fact it is a link to the Parts folder.
        /// </summary>
        public const string VarSMSAttachmentsRootPath = "/var/mobile/Library/SMS/Attachments/";
        /// <summary>
        /// In this folder the attachments are stored.
        /// The attachments are in a subfolder below.
        /// </summary>
        public const string VarSMSPartsRootPath = "/var/mobile/Library/SMS/Parts/";

        /// <summary>
        /// This is the char fpr a placeholder inside of SMS text message.
        /// </summary>
        public const char SMSAttachmentPlaceHolderChar = '\uFFFC';
        #endregion

        #region Methods
        /// <summary>
        /// Try to find the local Attachment file.
        /// </summary>
        /// <param name="smsItem">The SMS.</param>
        /// <param name="localRootPath">The local root path (without end slash) contains the UID folder and from there there is the Attachments folder.</param>
        /// <param name="extension">The iPhone file extension.</param>
        /// <param name="localPath">The local path.</param>
        /// <returns><b>true</b> if the file was found.</returns>
        public static Boolean FindMMSParts(IBaseIOSSmsItem smsItem, String localRootPath, String contentloc, Int32 contentId, Int32 partId, out String localPath, out String previewPath, ref String extension, out Boolean needFlipPreview)
        {
            localPath = String.Empty;
            previewPath = String.Empty;
            needFlipPreview = false;

            Int32 itemId = smsItem.Id;

            // Part folders are named by the low byte of the thread id in two hex digits and the
            // low four bits of the item id in two decimal digits. Example: thread 0x1A3 and item
            // 37 give "Parts\a3\05".
            DirectoryInfo di = new DirectoryInfo(Path.Combine(localRootPath, String.Format(NumberFormatInfo.InvariantInfo, "Parts\\{0:x2}\\{1:d2}", smsItem.ThreadId & 0xff, itemId & 0x0f)));
            if (di.Exists)
            {
                // Part file names are "<itemId>-<partId>.<extension>" and previews
                // "<itemId>-<partId>-preview", with no extension on the preview.
                String file = String.Format(NumberFormatInfo.InvariantInfo, "{0}-{1}.{2}", itemId, partId, extension);
                String preview = String.Format(NumberFormatInfo.InvariantInfo, "{0}-{1}-preview", itemId, partId);
                localPath = PathUtils.Combine(di.FullName, file);
                previewPath = PathUtils.Combine(di.FullName, preview);
                // Only messages still being sent report that their preview needs flipping.
                needFlipPreview = smsItem.SendState == SmsSendState.SENDING;
                // True means only that the folder exists; neither file is checked.
                return true;
            }
            else
            {
                localPath = String.Empty;
                previewPath = String.Empty;
                needFlipPreview = false;
                return false;
            }
        }

        #region GenerateAttachmentInfo
        public static Byte[] GenerateAttachmentInfo(IAttachmentList attachments)
        {
            List<String> guids = new List<String>();
            foreach (IBaseIOSAttachment attach in attachments)
            {
                // Multiple parts are left out of the GUID list.
                if (attach.MediaType != MediaType.Multiple)
                    guids.Add(attach.Guid);
            }

            Int32 count = guids.Count;
            // With no GUIDs, null is returned so no blob is written.
            if (count == 0)
                return null;
            if (count == 1)
                return GenerateOneAttachmentInfo(guids[0]);
            else
            {
                List<Byte> retBytes = new List<Byte>();
                Byte[] br0 = new Byte[]
                {
                    0x04, 0x0b, 0x73, 0x74, 0x72, 0x65, 0x61, 0x6d, 0x74, 0x79, 0x70, 0x65, 0x64, 0x81, 0xe8, 0x03, 
                    0x84, 0x01, 0x40, 0x84, 0x84, 0x84, 0x07, 0x4e, 0x53, 0x41, 0x72, 0x72, 0x61, 0x79, 0x00, 0x84, 
                    0x84, 0x08, 0x4e, 0x53, 0x4f, 0x62, 0x6a, 0x65, 0x63, 0x74, 0x00, 0x85, 0x84, 0x01, 0x69, 
                };
                retBytes.AddRange(br0);

                // Element count of the archived array, in the same variable-length form as string
                // lengths.
                AddStrLength(retBytes, count);

                retBytes.AddRange(new Byte[]
                {
                    0x92, 0x84, 0x84, 0x84, 0x08, 0x4e, 0x53, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 
                });
                retBytes.AddRange(new Byte[]
                {
                    0x01, 0x94, 0x84, 0x01, 0x2b, 
                });
                for (Int32 i = 0; i < count; i++)
                {
                    // Add (Object separator +) attach count (1, 2)
                    if (i > 0)
                        retBytes.AddRange(new Byte[] { 0x86, 0x92, 0x84, 0x96, 0x97 });

                    Byte[] bytes = UTF8Encoding.UTF8.GetBytes(guids[i]);
                    // A single length byte: a GUID longer than 255 UTF-8 bytes would wrap, while
                    // standard GUID strings are 36 bytes.
                    retBytes.Add((Byte)bytes.Length);
                    retBytes.AddRange(bytes);
                }

                retBytes.AddRange(new Byte[] { 0x86, 0x86 });

                return retBytes.ToArray();
            }
        }


        public static Byte[] GenerateAttachmentAttributedBody(IAttachmentList attachs, Version version)
        {
            // Before major version 6 the marker byte is 151, from 6 on it is 152; a text part in
            // the list later clears isAttachment, which switches the separators written below.
            Boolean isAttachment = version.Major < 6;
            Byte signAttachment = (Byte)(isAttachment ? 151 : 152);

            List<String> guids = new List<String>();
            Int32 count = 0;
            IBaseIOSAttachment firstPart = null;
            try
            {
                foreach (IBaseIOSAttachment attach in attachs)
                {
                    // A part is skipped only when it is Multiple and its file name looks like
                    // "text*.txt"; every other part, including other Multiple parts, gets a fresh
                    // GUID and is counted.
                    if (attach.MediaType != MediaType.Multiple || !(attach.FileName != null && attach.FileName.StartsWith("text") && attach.FileName.EndsWith(".txt")))
                    {
                        // Version 13 and later prefix the upper-case GUID with "at_0_"; the stored
                        // Guid is overwritten, so callers see the new value after this call.
                        if (version.Major >= 13)
                            attach.Guid = String.Format("at_0_{0}", Guid.NewGuid().ToString().ToUpper());
                        else
                            attach.Guid = Guid.NewGuid().ToString().ToUpper();

                        // Only non-Multiple parts contribute a GUID; a Multiple part instead
                        // switches the output to the non-attachment separators.
                        if (attach.MediaType != MediaType.Multiple)
                            guids.Add(attach.Guid);
                        else
                            isAttachment = false;

                        count++;
                        if (firstPart == null)
                            firstPart = attach;
                    }
                }

                if (count > 0 && firstPart != null)
                {
                    Int32 mediaCount = guids.Count;
                    Byte guidLength = 36;
                    if (version.Major >= 13)
                        guidLength = 41;
                    // A single media part uses the fixed one-part layout, with 41 as the GUID
                    // length byte from version 13 ("at_0_" plus 36 characters) and 36 before.
                    if (count == 1 && mediaCount == 1)
                        return GenerateAttachmentAttributedBody(guids[0], guidLength);
                    else
                    {
                        // A single counted part that is not media yields just its title as a plain
                        // archived string, or null if there is no title.
                        if (count == 1)
                        {
                            String a = firstPart.Title;
                            if (!String.IsNullOrEmpty(a))
                            {
                                NSArchiver archiver = new NSArchiver();
                                archiver.Add(a);
                                return archiver.GetAttributeBody;
                            }
                            return null;
                        }

                        List<Byte> retBytes = new List<Byte>();
                        retBytes.AddRange(new Byte[]
                        {
                            0x04, 0x0b, 0x73, 0x74, 0x72, 0x65, 0x61, 0x6d, 0x74, 0x79, 0x70, 0x65, 0x64, 0x81, 0xe8, 0x03, 
                            0x84, 0x01, 0x40, 0x84, 0x84, 0x84, 0x19, 0x4e, 0x53, 0x4d, 0x75, 0x74, 0x61, 0x62, 0x6c, 0x65, 
                            0x41, 0x74, 0x74, 0x72, 0x69, 0x62, 0x75, 0x74, 0x65, 0x64, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 
                            0x00, 0x84, 0x84, 0x12, 0x4e, 0x53, 0x41, 0x74, 0x74, 0x72, 0x69, 0x62, 0x75, 0x74, 0x65, 0x64, 
                            0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x00, 0x84, 0x84, 0x08, 0x4e, 0x53, 0x4f, 0x62, 0x6a, 0x65, 
                            0x63, 0x74, 0x00, 0x85, 0x92, 0x84, 0x84, 0x84, 0x0f, 0x4e, 0x53, 0x4d, 0x75, 0x74, 0x61, 0x62, 
                            0x6c, 0x65, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x01, 0x84, 0x84, 0x08, 0x4e, 0x53, 0x53, 0x74, 
                            0x72, 0x69, 0x6e, 0x67, 0x01, 0x95, 0x84, 0x01, 0x2b, 
                        });

                        // Extract attachments titles
                        List<Byte> at = new List<Byte>();
                        // The visible text is rebuilt from the parts in order: each media part
                        // contributes U+FFFC as its three UTF-8 bytes, each text part its title
                        // bytes.
                        foreach (IBaseIOSAttachment attach in attachs)
                        {
                            if (attach.MediaType != MediaType.Multiple || !(attach.FileName != null && attach.FileName.StartsWith("text") && attach.FileName.EndsWith(".txt")))
                            {
                                if(attach.MediaType != MediaType.Multiple)
                                    at.AddRange(new Byte[] { 0xEF, 0xBF, 0xBC, });
                                else if (!String.IsNullOrEmpty(attach.Title))
                                    at.AddRange(UTF8Encoding.UTF8.GetBytes(attach.Title));
                            }
                        }

                        // Add and signalize concatenated attachment titles
                        Int32 lb = at.Count;
                        // The prefix is the UTF-8 byte count of the concatenated text, not its
                        // character count.
                        AddStrLength(retBytes, lb);
                        retBytes.AddRange(at);

                        // Add image range positions counter
                        retBytes.AddRange(new Byte[] { 0x86, 0x84, 0x02, 0x69, 0x49, 0x01 });

                        // Add hidden multipart SMS text, and first multimedia part position counters
                        Int32 lbf = 0;
                        // startsWithText is true when the first counted part is text, so the first
                        // attribute range covers that text rather than a single placeholder.
                        bool startsWithText = firstPart.MediaType == MediaType.Multiple;
                        if (startsWithText)
                        {
                            // Range length is the title's UTF-16 character count; a media
                            // placeholder always spans one character.
                            if (firstPart.Title != null)
                                lbf = firstPart.Title.Length;
                        }
                        else
                            lbf = 1;

                        AddStrLength(retBytes, lbf);

                        retBytes.AddRange(new Byte[]
                        {
                            0x92, 0x84, 0x84, 0x84, 0x0c, 0x4e, 0x53, 0x44, 0x69, 0x63, 0x74, 0x69, 0x6f, 0x6e, 0x61, 0x72, 
                            0x79, 0x00, 0x95, 0x84, 0x01, 0x69, 
                        });

                        // Add first range marker if it is a meta-SMS
                        if (startsWithText)
                            retBytes.AddRange(new Byte[] { 0x01, 0x92, 0x84, 0x98, 0x98, 0x1d, 0x5f, 0x5f, 0x6b, 0x49, 0x4d, 0x4d, 0x65, 0x73, 0x73, 0x61, 0x67, 0x65, 0x50, 0x61, 0x72, 0x74, 0x41, 0x74, 0x74, 0x72, 0x69, 0x62, 0x75, 0x74, 0x65, 0x4e, 0x61, 0x6d, 0x65, 0x86, 0x92, 0x84, 0x84, 0x84, 0x08, 0x4e, 0x53, 0x4e, 0x75, 0x6d, 0x62, 0x65, 0x72, 0x00, 0x84, 0x84, 0x07, 0x4e, 0x53, 0x56, 0x61, 0x6c, 0x75, 0x65, 0x00, 0x95, 0x84, 0x01, 0x2a, 0x84, 0x9b, 0x9b, 0x00, 0x86, 0x86, 0x99, 0x02, 0x01, 0x92, 0x84, 0x9a, 0x9b });
                        else
                        {
                            retBytes.AddRange(new Byte[] { 0x02, 0x92, 0x84, 0x98, 0x98, 0x22, 0x5f, 0x5f, 0x6b, 0x49, 0x4d, 0x46, 0x69, 0x6c, 0x65, 0x54, 0x72, 0x61, 0x6e, 0x73, 0x66, 0x65, 0x72, 0x47, 0x55, 0x49, 0x44, 0x41, 0x74, 0x74, 0x72, 0x69, 0x62, 0x75, 0x74, 0x65, 0x4e, 0x61, 0x6d, 0x65, 0x86, 0x92, 0x84, signAttachment, 0x98, });
                            retBytes.Add(guidLength);
                        }

                        // Add last associate treemap entries:
                        // GUID, NSDictionary, nsdict_length, 
                        // __kIMMessagePartAttributeName, NSNumber, NSValue 
                        // nsnumber, nsvalue_0
                        Int32 atts = 0;
                        Int32 ivFin = 0;
                        bool isPure = false;
                        // This third pass must visit parts in the same order and with the same
                        // filter as the two passes above, or the ranges will not line up with the
                        // text.
                        foreach (IBaseIOSAttachment attach in attachs)
                        {
                            if (attach.MediaType != MediaType.Multiple || !(attach.FileName != null && attach.FileName.StartsWith("text") && attach.FileName.EndsWith(".txt")))
                            {
                                Boolean isMulti = attach.MediaType == MediaType.Multiple;
                                if (!isMulti)
                                {
                                    // ivFin counts entries written, so this branch fires only for
                                    // the first media entry after a leading text part.
                                    if (startsWithText && ivFin == 0)
                                    {
                                        retBytes.AddRange(new Byte[] { 0x02, 0x92, 0x84, 0x98, 0x98, 0x22, 0x5f, 0x5f, 0x6b, 0x49, 0x4d, 0x46, 0x69, 0x6c, 0x65, 0x54, 0x72, 0x61, 0x6e, 0x73, 0x66, 0x65, 0x72, 0x47, 0x55, 0x49, 0x44, 0x41, 0x74, 0x74, 0x72, 0x69, 0x62, 0x75, 0x74, 0x65, 0x4e, 0x61, 0x6d, 0x65, 0x86, 0x92, 0x84, signAttachment, 0x98 });
                                        retBytes.Add(guidLength);
                                    }
                                    else if (atts > 0)
                                    {
                                        if (startsWithText)
                                            retBytes.AddRange(new Byte[] { 0x01, 0x92, 0x84, 0x9a, 0x9b, 0x02, 0x92, 0xa1, 0x92, 0x84, signAttachment, 0x98 });
                                        else
                                            retBytes.AddRange(new Byte[] { 0x01, 0x92, 0x84, 0x9a, 0x9b, 0x02, 0x92, 0x9b, 0x92, 0x84, signAttachment, 0x98 });
                                        retBytes.Add(guidLength);
                                    }

                                    retBytes.AddRange(UTF8Encoding.UTF8.GetBytes(attach.Guid));

                                    // Entries after the first refer back to earlier archived
                                    // objects by these reference bytes instead of repeating class
                                    // names.
                                    if (atts > 0)
                                    {
                                        if (isAttachment)
                                            retBytes.AddRange(new Byte[] { 0x86, 0x92, 0x9d, 0x92, 0x9e });
                                        else if (startsWithText)
                                            retBytes.AddRange(new Byte[] { 0x86, 0x92, 0x9b, 0x92, 0x84, 0x9d, 0x9e, 0x9f, 0x9b });
                                        else
                                            retBytes.AddRange(new Byte[] { 0x86, 0x92, 0x9d, 0x92, 0x84, 0x9f, 0x9e, 0xa1, 0x9b });
                                    }

                                    // Attach first range (__kIMMessagePartAttributeName, NSNumber, NSValue(42))
                                    if (!startsWithText && atts == 0)
                                    {
                                        retBytes.AddRange(new Byte[] { 0x86, 0x92, 0x84, 0x98, 0x98, 0x1d, 0x5f, 0x5f, 0x6b, 0x49, 0x4d, 0x4d, 0x65, 0x73, 0x73, 0x61, 0x67, 0x65, 0x50, 0x61, 0x72, 0x74, 0x41, 0x74, 0x74, 0x72, 0x69, 0x62, 0x75, 0x74, 0x65, 0x4e, 0x61, 0x6d, 0x65, 0x86, 0x92, 0x84, 0x84, 0x84, 0x08, 0x4e, 0x53, 0x4e, 0x75, 0x6d, 0x62, 0x65, 0x72, 0x00, 0x84, 0x84, 0x07, 0x4e, 0x53, 0x56, 0x61, 0x6c, 0x75, 0x65, 0x00, 0x95, 0x84, 0x01, 0x2a, 0x84, 0x9b, 0x9b });
                                        if (isAttachment)
                                            retBytes.AddRange(new Byte[] { 0x00, 0x86 });
                                    }
                                }
                                else if (atts > 0)
                                {
                                    Int32 lm;
                                    if (attach.Title == null)
                                        lm = 0;
                                    else
                                        lm = attach.Title.Length;

                                    // Only a lead-media message whose previous part was not a text
                                    // part and whose text is longer than 127 gets the rewritten
                                    // previous entry, because the length prefix then grows past
                                    // one byte.
                                    if (startsWithText && !isPure && lm > 127)
                                    {
                                        // Removes the 14 bytes appended for the previous entry's
                                        // closing tail, then writes the longer form; the count of
                                        // 14 must match that tail, so any change to those arrays
                                        // must update this number.
                                        retBytes.RemoveRange(retBytes.Count - 14, 14);
                                        retBytes.AddRange(new Byte[] { 0x86, 0x92, 0x84, 0x98, 0x98, 0x1d, 0x5f, 0x5f, 0x6b, 0x49, 0x4d, 0x4d, 0x65, 0x73, 0x73, 0x61, 0x67, 0x65, 0x50, 0x61, 0x72, 0x74, 0x41, 0x74, 0x74, 0x72, 0x69, 0x62, 0x75, 0x74, 0x65, 0x4e, 0x61, 0x6d, 0x65 });
                                        retBytes.AddRange(new Byte[] { 0x86, 0x92, 0x84, 0x9d, 0x9e, 0x9f, 0x9b, (Byte)(atts - 1), 0x86, 0x86, 0x99, (Byte)(atts + 1) });
                                    }

                                    AddStrLength(retBytes, lm);

                                    if (startsWithText)
                                        retBytes.AddRange(new Byte[] { 0x92, 0x84, 0x9a, 0x9b, 0x01, 0x92, 0x9b, 0x92, 0x84, 0x9d, 0x9e, 0x9f, 0x9b });
                                    else
                                        retBytes.AddRange(new Byte[] { 0x92, 0x84, 0x9a, 0x9b, 0x01, 0x92, 0x9d, 0x92, 0x84, 0x9f, 0x9e, 0xa1, 0x9b });
                                }
                                else
                                {
                                    // The first counted part writes nothing here; only its kind is
                                    // kept for the next entry, and the counter still advances.
                                    isPure = isMulti;
                                    atts++;
                                    continue;
                                }

                                // In the non-attachment layout each range carries its zero-based
                                // index byte; the index is a single byte, so more than 255 parts
                                // would wrap.
                                if (!isAttachment)
                                    retBytes.Add((Byte)atts);
                                // All but the last entry end with the next range number (atts +
                                // 2); the last closes the dictionary and the string.
                                if (atts < count - 1)
                                {
                                    if (isAttachment)
                                        retBytes.AddRange(new Byte[] { 0x86, 0x99, (Byte)(atts + 2) });
                                    else
                                        retBytes.AddRange(new Byte[] { 0x86, 0x86, 0x99, (Byte)(atts + 2) });
                                }
                                else
                                {
                                    if (isAttachment)
                                        retBytes.AddRange(new Byte[] { 0x86, 0x86 });
                                    else
                                        retBytes.AddRange(new Byte[] { 0x86, 0x86, 0x86 });
                                }

                                isPure = isMulti;
                                ivFin++;
                                atts++;
                            }
                        }
                        return retBytes.ToArray();
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as null rather than a partial blob.
                Loger.WriteLine("Generate attachment attributed body build error: ", ex);
                return null;
            }
        }

        /// <summary>
        /// Fixed layout for one GUID; the header is followed by the GUID's UTF-8 byte count as
        /// its length prefix.
        /// </summary>
        public static Byte[] GenerateOneAttachmentInfo(string guid)
        {
            List<Byte> retBytes = new List<Byte>();
            Byte[] br0 = new Byte[]
            {
                0x04, 0x0b, 0x73, 0x74, 0x72, 0x65, 0x61, 0x6d, 0x74, 0x79, 0x70, 0x65, 0x64, 0x81, 0xe8, 0x03, 
                0x84, 0x01, 0x40, 0x84, 0x84, 0x84, 0x0e, 0x4e, 0x53, 0x4d, 0x75, 0x74, 0x61, 0x62, 0x6c, 0x65, 
                0x41, 0x72, 0x72, 0x61, 0x79, 0x00, 0x84, 0x84, 0x07, 0x4e, 0x53, 0x41, 0x72, 0x72, 0x61, 0x79, 
                0x00, 0x84, 0x84, 0x08, 0x4e, 0x53, 0x4f, 0x62, 0x6a, 0x65, 0x63, 0x74, 0x00, 0x85, 0x84, 0x01, 
                0x69, 0x01, 0x92, 0x84, 0x84, 0x84, 0x0f, 0x4e, 0x53, 0x4d, 0x75, 0x74, 0x61, 0x62, 0x6c, 0x65, 
                0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x01, 0x84, 0x84, 0x08, 0x4e, 0x53, 0x53, 0x74, 0x72, 0x69, 
                0x6e, 0x67, 0x01, 0x95, 0x84, 0x01, 0x2b, 
            };
            retBytes.AddRange(br0);

            Byte[] bytes = UTF8Encoding.UTF8.GetBytes(guid);
            AddStrLength(retBytes, bytes.Length);
            retBytes.AddRange(bytes);

            retBytes.AddRange(new Byte[] { 0x86, 0x86 });
            return retBytes.ToArray();
        }

        /// <summary>
        /// guidLength is written as the GUID's length byte, so it must equal the UTF-8 byte count
        /// of attachGuid (36 or 41 as used above).
        /// </summary>
        public static Byte[] GenerateAttachmentAttributedBody(String attachGuid, Byte guidLength)
        {
            // The initial capacity is only a sizing hint; the list grows if needed.
            List<Byte> retBytes = new List<Byte>(308);

            Byte[] m0 = new Byte[]
            {
                0x04, 0x0b, 0x73, 0x74, 0x72, 0x65, 0x61, 0x6d, 0x74, 0x79, 0x70, 0x65, 0x64, 0x81, 0xe8, 0x03, 
                0x84, 0x01, 0x40, 0x84, 0x84, 0x84, 0x19, 0x4e, 0x53, 0x4d, 0x75, 0x74, 0x61, 0x62, 0x6c, 0x65, 
                0x41, 0x74, 0x74, 0x72, 0x69, 0x62, 0x75, 0x74, 0x65, 0x64, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 
                0x00, 0x84, 0x84, 0x12, 0x4e, 0x53, 0x41, 0x74, 0x74, 0x72, 0x69, 0x62, 0x75, 0x74, 0x65, 0x64, 
                0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x00, 0x84, 0x84, 0x08, 0x4e, 0x53, 0x4f, 0x62, 0x6a, 0x65, 
                0x63, 0x74, 0x00, 0x85, 0x92, 0x84, 0x84, 0x84, 0x0f, 0x4e, 0x53, 0x4d, 0x75, 0x74, 0x61, 0x62, 
                0x6c, 0x65, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x01, 0x84, 0x84, 0x08, 0x4e, 0x53, 0x53, 0x74, 
                0x72, 0x69, 0x6e, 0x67, 0x01, 0x95, 0x84, 0x01, 0x2b, 0x03, 0xEF, 0xBF, 0xBC, 0x86, 0x84, 0x02, 
                0x69, 0x49, 0x01, 0x01, 0x92, 0x84, 0x84, 0x84, 0x0c, 0x4e, 0x53, 0x44, 0x69, 0x63, 0x74, 0x69, 
                0x6f, 0x6e, 0x61, 0x72, 0x79, 0x00, 0x95, 0x84, 0x01, 0x69, 0x02, 0x92, 0x84, 0x98, 0x98, 0x22, 
                0x5f, 0x5f, 0x6b, 0x49, 0x4d, 0x46, 0x69, 0x6c, 0x65, 0x54, 0x72, 0x61, 0x6e, 0x73, 0x66, 0x65, 
                0x72, 0x47, 0x55, 0x49, 0x44, 0x41, 0x74, 0x74, 0x72, 0x69, 0x62, 0x75, 0x74, 0x65, 0x4e, 0x61, 
                0x6d, 0x65, 0x86, 0x92, 0x84, 0x98, 0x98, 
            };
            retBytes.AddRange(m0);

            retBytes.Add(guidLength);
            retBytes.AddRange(UTF8Encoding.UTF8.GetBytes(attachGuid));

            Byte[] m1 = new Byte[]
            {
                0x86, 0x92, 0x84, 0x98, 0x98, 0x1d, 0x5f, 0x5f, 0x6b, 0x49, 0x4d, 0x4d, 0x65, 0x73, 0x73, 0x61, 
                0x67, 0x65, 0x50, 0x61, 0x72, 0x74, 0x41, 0x74, 0x74, 0x72, 0x69, 0x62, 0x75, 0x74, 0x65, 0x4e, 
                0x61, 0x6d, 0x65, 0x86, 0x92, 0x84, 0x84, 0x84, 0x08, 0x4e, 0x53, 0x4e, 0x75, 0x6d, 0x62, 0x65, 
                0x72, 0x00, 0x84, 0x84, 0x07, 0x4e, 0x53, 0x56, 0x61, 0x6c, 0x75, 0x65, 0x00, 0x95, 0x84, 0x01, 
                0x2a, 0x84, 0x9b, 0x9b, 0x00, 0x86, 0x86, 0x86, 
            };
            retBytes.AddRange(m1);

            return retBytes.ToArray();
        }
        #endregion
        #region internal methods

        /// <summary>
        /// Adds the byte-count of a string to the byte stream.
        /// </summary>
        /// <param name="byteList">The byte stream.</param>
        /// <param name="value">Length of the string.</param>
        private static void AddStrLength(List<Byte> byteList, Int32 value)
        {
            // Length prefix for the archived stream: values up to 127 take one byte, 128..32767
            // take 0x81 plus two little-endian bytes, larger values take 0x82 plus four
            // little-endian bytes. Example: 300 becomes 0x81, 0x2C, 0x01.
            if (value > 0x7fff)
            {
                byteList.Add(0x82);
                byteList.Add((Byte)(value & 0xff));
                byteList.Add((Byte)((value >> 8) & 0xff));
                byteList.Add((Byte)((value >> 16) & 0xff));
                byteList.Add((Byte)((value >> 24) & 0xff));
            }
            else if (value > 0x7F)
            {
                byteList.Add(0x81);
                byteList.Add((Byte)(value & 0xff));
                byteList.Add((Byte)((value >> 8) & 0xff));
            }
            else
            {
                byteList.Add((Byte)(value & 0xff));
            }
        }
        #endregion
        #endregion
    }
    #endregion
}
