using System;
using System.IO;

using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    class PlistHelper
    {
        //This object is used for all LoadPList calls to ensure that only one
        //thread can execute a LoadPList call at a time.

        private object syncObject = new object();
        /// <summary>
        /// Returns default(T) both when the file is missing and when deserialization gives null.
        /// Use the out overload to tell these apart.
        /// </summary>
        public T LoadPList<T>(string fileName)
        {
            object content = LoadPList(fileName, typeof(T));
            if (content != null)
            {
                return (T)content;
            }

            return default(T);
        }

        public bool LoadPList<T>(string fileName, out T content)
        {
            object obj = LoadPList(fileName, typeof(T));
            if (obj != null)
            {
                content = (T)obj;
                return true;
            }

            content = default(T);
            return false;
        }

        /// <summary>
        /// Only the file read is under the lock. Deserialization runs outside it, so parsing does
        /// not hold up other callers. A missing file gives null.
        /// </summary>
        public object LoadPList(string fileName, Type typeInfo)
        {
            NSDictionary output = null;

            lock (syncObject)
            {
                FileInfo propertyListFile = new FileInfo(fileName);
                if (propertyListFile.Exists)
                {
                    using (Stream stream = propertyListFile.OpenRead())
                    {                        
                        output = NSDictionary.FromStream(stream);                        
                    }
                }
            }

            if (output != null)
            {
                PListSerializer serializer = new PListSerializer();
                return serializer.Deserialize(output, typeInfo);
            }

            return null;
        }

        /// <summary>
        /// Fills an existing object. When the file is missing, content is left untouched.
        /// </summary>
        public void LoadPList(string fileName, Type typeInfo, object content)
        {
            NSDictionary output = null;

            lock (syncObject)
            {
                FileInfo propertyListFile = new FileInfo(fileName);
                if (propertyListFile.Exists)
                {
                    using (Stream stream = propertyListFile.OpenRead())
                    {
                        output = NSDictionary.FromStream(stream);                        
                    }
                }
            }

            if (output != null)
            {
                PListSerializer serializer = new PListSerializer();
                serializer.Deserialize(output, content, typeInfo);
            }
        }

        /// <summary>
        /// content must not be null, because its runtime type is used to serialize it.
        /// </summary>
        public bool SavePList(string fileName, object content, NSPropertyListFormat format)
        {
            return SavePList(fileName, content.GetType(), content, format);
        }

        public bool SavePList(string fileName, Type contentType, object content, NSPropertyListFormat format)
        {
            // Serializing before the file is opened means an exception here leaves any existing
            // file unchanged.
            PListSerializer serializer = new PListSerializer();
            NSDictionary output = new NSDictionary();
            serializer.Serialize(output, contentType, content);            

            lock (syncObject)
            {
                FileInfo propertyListFile = new FileInfo(fileName);
                if (!propertyListFile.Directory.Exists)
                {
                    propertyListFile.Directory.Create();
                }

                // Create truncates an existing file. The method returns true or throws, and never
                // returns false.
                using (Stream stream = propertyListFile.Create())
                {
                    output.Save(stream, format);
                    return true;
                }
            }            
        }
    }
}
