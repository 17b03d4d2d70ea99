/*
 * Appends timestamped XML records to daily files in a folder set once through SetLogFilePath.
 * Plain messages go to a MessageLog file and exceptions go to an ExceptionLog file, each named
 * with today's date. Each write opens the file in append mode, writes one XML element and closes
 * it. As a result, a file holds a sequence of root-level elements rather than a single XML
 * document.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using System.Globalization;

namespace OrderProcess
{
    public class ReallySimpleLog
    {
        /// <summary>
        /// Shared by every write and must be set before logging; otherwise Path.Combine throws and
        /// the catch silently drops the entry.
        /// </summary>
        private static string logFilePath;

        public static void SetLogFilePath(string path)
        {
            logFilePath = path;
        }

        /// <summary>
        /// The prefix comes from local time in yyyyMMdd form, so a new file starts at local
        /// midnight.
        /// </summary>
        public static string GetFilenameYYYMMDD(string suffix, string extension)
        {
            return DateTime.Now.ToString("yyyyMMdd") + suffix + extension;
        }

        public static void WriteLog(string message)
        {
            try
            {
                string path = Path.Combine(logFilePath, GetFilenameYYYMMDD(@"MessageLog", @".xml"));
                StreamWriter sw = new StreamWriter(path, true);                

                XElement log = new XElement("Log",
                                    new XElement("Time", DateTime.Now.ToString(CultureInfo.InvariantCulture)),
                                    new XElement("Message", message));
                sw.WriteLine(log);
                sw.Close();
            }
            catch(Exception) { }
        }

        public static void WriteLog(Exception ex)
        {
            try
            {
                string path = Path.Combine(logFilePath, GetFilenameYYYMMDD(@"ExceptionLog", @".xml"));
                StreamWriter sw = new StreamWriter(path, true);

                XElement log = new XElement("LogException",
                                    new XElement("Time", DateTime.Now.ToString(CultureInfo.InvariantCulture)),
                                    new XElement("Exception",
                                        new XElement("Source", ex.Source),
                                        new XElement("Message", ex.Message),
                                        new XElement("StackTrace", ex.StackTrace)));
                // Only one level of inner exception is recorded; deeper InnerException chains are
                // not walked.
                if (ex.InnerException != null)
                {
                    var element = log.Element("Exception");
                    if (element != null) 
                        element.Add(new XElement("InnerException",
                            new XElement("Source", ex.InnerException.Source),
                            new XElement("Message", ex.InnerException.Message),
                            new XElement("StackTrace", ex.InnerException.StackTrace)));
                }

                sw.WriteLine(log);
                sw.Close();
            }
            catch (Exception) { }
		}
    }
}
