using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Interface.Model;

namespace OrderProcess.Helpers
{
    /// <summary>
    /// Keeps one object in an XML file of the working directory: GetObject reads the file (or
    /// keeps the default when there is none yet) and SaveObject writes the same object back.
    /// </summary>
    public class XmlSerializer<T> where T : class
    {
        readonly string filePath;
        T data;

        public XmlSerializer(string fileName, T defaultValue)
        {
            filePath = Path.Combine(StaticHolder.WorkingDirectory, fileName);
            data = defaultValue;
        }

        public T GetObject()
        {
            if (File.Exists(filePath))
            {
                using (var reader = File.OpenText(filePath))
                {
                    data = (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            return data;
        }

        public void SaveObject()
        {
            using (var writer = File.CreateText(filePath))
            {
                new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(writer, ToSave(data));
            }
        }

        protected virtual T ToSave(T value)
        {
            return value;
        }
    }

    /// <summary>
    /// The saved orders: those the predicate names stay in the file, the others only for 30 days
    /// after purchase, the time CleaningCleanup keeps backed up order files.
    /// </summary>
    public class OrdersSerializer : XmlSerializer<List<Orders>>
    {
        readonly Func<Orders, bool> keep;

        public OrdersSerializer(string fileName, List<Orders> defaultValue, Func<Orders, bool> predicate)
            : base(fileName, defaultValue)
        {
            keep = predicate;
        }

        protected override List<Orders> ToSave(List<Orders> orders)
        {
            return orders.Where(o => keep(o) || (DateTime.Now - o.PurchaseDate).Days <= 30).ToList();
        }
    }
}
