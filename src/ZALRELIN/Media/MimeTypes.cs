using System;
using System.Collections.Generic;

namespace ZALRELIN.Common
{
    /// <summary>
    /// MIME types and Apple uniform type identifiers (UTI) of file extensions. Lookups ignore case;
    /// an unknown extension gives an empty string.
    /// </summary>
    public static class MimeTypes
    {
        // extension, MIME type, UTI; the first row of a MIME type or UTI gives its extension.
        private static readonly string[,] table = new string[,]
        {
            { "jpg", "image/jpeg", "public.jpeg" },
            { "jpeg", "image/jpeg", "public.jpeg" },
            { "png", "image/png", "public.png" },
            { "gif", "image/gif", "com.compuserve.gif" },
            { "bmp", "image/bmp", "com.microsoft.bmp" },
            { "tif", "image/tiff", "public.tiff" },
            { "tiff", "image/tiff", "public.tiff" },
            { "heic", "image/heic", "public.heic" },
            { "heif", "image/heif", "public.heif" },
            { "webp", "image/webp", "org.webmproject.webp" },
            { "ico", "image/x-icon", "com.microsoft.ico" },
            { "mp3", "audio/mpeg", "public.mp3" },
            { "m4a", "audio/mp4", "public.mpeg-4-audio" },
            { "aac", "audio/aac", "public.aac-audio" },
            { "wav", "audio/wav", "com.microsoft.waveform-audio" },
            { "amr", "audio/amr", "org.3gpp.adaptive-multi-rate-audio" },
            { "caf", "audio/x-caf", "com.apple.coreaudio-format" },
            { "m4r", "audio/x-m4r", "com.apple.m4a-audio" },
            { "opus", "audio/ogg", "org.xiph.opus" },
            { "mp4", "video/mp4", "public.mpeg-4" },
            { "m4v", "video/x-m4v", "com.apple.m4v-video" },
            { "mov", "video/quicktime", "com.apple.quicktime-movie" },
            { "3gp", "video/3gpp", "public.3gpp" },
            { "avi", "video/x-msvideo", "public.avi" },
            { "txt", "text/plain", "public.plain-text" },
            { "html", "text/html", "public.html" },
            { "htm", "text/html", "public.html" },
            { "vcf", "text/vcard", "public.vcard" },
            { "ics", "text/calendar", "com.apple.ical.ics" },
            { "rtf", "text/rtf", "public.rtf" },
            { "xml", "text/xml", "public.xml" },
            { "pdf", "application/pdf", "com.adobe.pdf" },
            { "zip", "application/zip", "public.zip-archive" },
            { "doc", "application/msword", "com.microsoft.word.doc" },
            { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "org.openxmlformats.wordprocessingml.document" },
            { "xls", "application/vnd.ms-excel", "com.microsoft.excel.xls" },
            { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "org.openxmlformats.spreadsheetml.sheet" },
            { "ppt", "application/vnd.ms-powerpoint", "com.microsoft.powerpoint.ppt" },
            { "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation", "org.openxmlformats.presentationml.presentation" },
            { "plist", "application/x-plist", "com.apple.property-list" },
            { "pkpass", "application/vnd.apple.pkpass", "com.apple.pkpass" },
        };

        /// <summary>
        /// Scans the rows in order and returns the first match, so row order decides reverse
        /// lookups: "image/jpeg" gives "jpg", not "jpeg", and "text/html" gives "html". A null or
        /// empty key returns an empty string without scanning.
        /// </summary>
        private static string Find(int keyColumn, string key, int valueColumn)
        {
            if (!string.IsNullOrEmpty(key))
            {
                for (int i = 0; i < table.GetLength(0); i++)
                {
                    // Ordinal and case-blind, so "JPG" and "Image/PNG" match whatever the culture;
                    // there is no other normalising.
                    if (string.Equals(table[i, keyColumn], key, StringComparison.OrdinalIgnoreCase))
                        return table[i, valueColumn];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// "jpg" or ".jpg" gives "image/jpeg".
        /// </summary>
        public static string MimeTypeByExtension(string extension)
        {
            // Strips every leading dot, so "..jpg" also gives "image/jpeg". A null extension stays
            // null and gives an empty string.
            return Find(0, extension == null ? null : extension.TrimStart('.'), 1);
        }

        public static string MimeTypeByFileName(string fileName)
        {
            // A null name is passed on as an empty one.
            return MimeTypeByExtension(System.IO.UnixPath.GetExtensionWithoutDot(fileName ?? string.Empty));
        }

        /// <summary>
        /// The extension, without a dot, of a MIME type.
        /// </summary>
        public static string ExtensionByMimeType(string mimeType)
        {
            // Only surrounding whitespace is trimmed, so a type with parameters such as
            // "text/plain; charset=utf-8" finds no row and gives an empty string.
            return Find(1, mimeType == null ? null : mimeType.Trim(), 0);
        }

        /// <summary>
        /// The MIME type of a UTI, such as "public.jpeg".
        /// </summary>
        public static string FromUTIType(string uti)
        {
            // The UTI is not trimmed, so a UTI with surrounding spaces gives an empty string.
            return Find(2, uti, 1);
        }

        public static string UTIByExtension(string extension)
        {
            return Find(0, extension == null ? null : extension.TrimStart('.'), 2);
        }

        public static string UTIByMimeType(string mimeType)
        {
            return Find(1, mimeType == null ? null : mimeType.Trim(), 2);
        }
    }
}
