using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace AltaRo.Common
{
    public static class SerializationHelper
    {
        private static Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Serialize an object to Xml String
        /// </summary>
        /// <typeparam name="T">Class type to serialize from</typeparam>
        /// <param name="sObject">The object to serailize</param>
        /// <returns>Xml String</returns>
        /// <exception cref="InvalidOperationException">Thrown wheren serialization fails</exception>
        public static string SaveToXml<T>(T sObject)
        {
            // Disposing the reader also disposes the stream under it, which is why the stream is
            // disposed only when no reader was made.
            StreamReader reader = null;
            MemoryStream stream = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                stream = new MemoryStream();
                serializer.Serialize(stream, sObject);
                stream.Seek(0, SeekOrigin.Begin);
                reader = new StreamReader(stream);
                // The XML text carries the encoding declaration of the serializer's default
                // output.
                return reader.ReadToEnd();
            }
            finally
            {
                if (reader != null)
                    reader.Dispose();
                else if (stream != null)
                    stream.Dispose();
            }
        }

        /// <summary>
        /// Restores a  serialized class from XML String
        /// </summary>
        /// <typeparam name="T">Class type to serialize to</typeparam>
        /// <param name="xmlString">The object to serailize from</param>
        /// <returns>Class Instance corresponding to type T</returns>
        /// <exception cref="InvalidOperationException">Thrown when serialization fails</exception>
        public static T LoadFromXml<T>(string xmlString)
        {
            StringReader reader = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                reader = new StringReader(xmlString);
                // The XmlReader is not disposed here; only the StringReader is.
                return (T)serializer.Deserialize(XmlReader.Create(reader));
            }
            finally
            {
                if (reader != null)
                    reader.Dispose();
            }

        }

        /// <summary>
        /// Converts a collection to CSV
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection">The collection object to convert</param>
        /// <returns></returns>
        public static string ToCsv<T>(IEnumerable<T> collection)
        {
            // A null collection gives null rather than an empty string.
            string values = null;
            if (collection != null)
            {
                // Items are written with ToString and are not quoted, so values that contain
                // commas do not read back as they were written.
                values = string.Join(",", collection.Select(p => p.ToString()));
            }
            return values;
        }

        /// <summary>
        /// Converts a CSV to a collection of type T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="csvData">The CSV data to conver</param>
        /// <returns></returns>
        public static IEnumerable<T> FromCsv<T>(this string csvData)
        {
            List<T> collection = new List<T>();
            // A null or blank input gives an empty list. Empty fields are dropped, so "1,,2" reads
            // as two items.
            if (!string.IsNullOrWhiteSpace(csvData))
            {
                collection = csvData.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(value => Convert.ChangeType(value, typeof(T))).Cast<T>()
                    .ToList();
            }
            return collection;
        }
    }
}
