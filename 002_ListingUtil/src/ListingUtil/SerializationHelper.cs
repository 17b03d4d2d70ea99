/*
 * Writes one object type to XML and reads it back, keeping the last saved or loaded object in
 * Data. Save writes to the time-stamped path from FileUtils.GetFilePath. Load reads FileName from
 * the assembly's directory, so the two methods use different locations.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace ListingUtil
{
    public class SerializationHelper<T> where T : class, new()
    {
        private string _fileName;
        private T _data;

        /// <summary>
        /// Falls back to Data.xml when unset or empty; only Load uses it.
        /// </summary>
        public string FileName
        {
            get
            {
                if (string.IsNullOrEmpty(_fileName))
                {
                    _fileName = "Data.xml";
                }
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        public T Data
        {
            get
            {
                if (_data == null)
                {
                    _data = new T();
                }
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        public void Save(T obj)
        {
            string fileName = FileUtils.GetFilePath(obj);

            // A failed write or serialization reaches the caller: the object was not saved.
            Data = obj;
            using (TextWriter writer = new StreamWriter(fileName))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(writer, Data);
            }
        }

        /// <summary>
        /// A missing file throws. If the XML does not give a T, the as-cast yields null and the
        /// Data getter replaces it with a new T, so Load never returns null.
        /// </summary>
        public T Load()
        {
            string fileName = Path.Combine(GetExecutionPath(), FileName);
            {
                using (TextReader writer = new StreamReader(fileName))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    Data = serializer.Deserialize(writer) as T;
                }
            }
            return Data;
        }

        /// <summary>
        /// Turns the assembly's CodeBase URI into a local directory path.
        /// </summary>
        public static string GetExecutionPath()
        {
            string location = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
            Uri uri = new Uri(Path.GetDirectoryName(location));
            return uri.LocalPath;
        }
    }
}
