/*
 * Two logging helpers: a static method that appends one timestamped line to a text file, and a
 * TextWriter subclass that records each WriteLine call as an Error element in an XML file. The XML
 * writer opens its document and root Errors element in the constructor, and only Close writes the
 * matching end tags. After Close or Dispose the inner writer is null, so WriteLine must not be
 * called on that instance again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;

namespace OrderProcess.Helpers
{
    public static class Logger
    {
        /// <summary>
        /// The line is built as "&lt;time&gt; message", so time "12:00" and message "started"
        /// append "&lt;12:00&gt; started". Any exception, such as an I/O error, is printed to the
        /// console and swallowed, so callers never see a failure.
        /// </summary>
        public static void WriteMessage(string time, string message, string filePath, string fileDirectory)
        {
            try
            {
                IEnumerable<string> lines = new List<string>
                {
                    string.Format("<{0}> {1}", time, message)
                };

                // AppendAllLines creates a missing file but not a missing folder, so the directory
                // has to exist first.
                if (!Directory.Exists(fileDirectory))
                {
                    Directory.CreateDirectory(fileDirectory);
                }

                File.AppendAllLines(filePath, lines);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }
    }
    public class ErrorLogWriter : TextWriter
    {
        #region Members

        private bool _disposed;
        private XmlTextWriter _xtw;

        #endregion

        #region Constructors

        public ErrorLogWriter(string filePath)
        {
            _disposed = false;
            // Encoding.Unicode matches what the Encoding property reports.
            _xtw = new XmlTextWriter(filePath, Encoding.Unicode) { Formatting = Formatting.Indented };

            _xtw.WriteStartDocument();
            _xtw.WriteStartElement("Errors");
            // Flushing here writes the prologue and the open Errors element to disk before any
            // entry arrives.
            _xtw.Flush();
        }

        #endregion
        #region Destructor

        /// <summary>
        /// The finalizer only closes the XML writer, so the end tags for Errors are written by
        /// Close alone.
        /// </summary>
        ~ErrorLogWriter()
        {
            Dispose(false);
        }

        #endregion
        #region Implement

        /// <summary>
        /// The _disposed flag turns repeated calls into no-ops; a failure while closing is printed,
        /// and the instance is still marked disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                try
                {
                    _xtw.Close();
                    _xtw = null;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }

                _disposed = true;
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// The end elements must be written and flushed before Dispose closes the writer and sets
        /// it to null.
        /// </summary>
        public override void Close()
        {
            _xtw.WriteEndElement();
            _xtw.WriteEndDocument();
            _xtw.Flush();

            Dispose(true);

            GC.SuppressFinalize(this);
        }

        public override Encoding Encoding
        {
            get
            {
                return Encoding.Unicode;
            }
        }

        /// <summary>
        /// Synchronized locks on the instance, so entries from concurrent threads do not
        /// interleave. NoInlining keeps this method as its own stack frame. Frame 0 is WriteLine
        /// and frame 1 is its direct caller, so GetFrame(2) names the method one level above that
        /// caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public override void WriteLine(string txt)
        {
            _xtw.WriteStartElement("Error");
            _xtw.WriteStartElement("Time");
            _xtw.WriteString(DateTime.Now.ToLongTimeString());
            _xtw.WriteEndElement();
            _xtw.WriteStartElement("Class");
            _xtw.WriteString(new System.Diagnostics.StackTrace().GetFrame(2).GetMethod().ReflectedType.FullName);
            _xtw.WriteEndElement();
            _xtw.WriteStartElement("Class_Method");
            _xtw.WriteString(new System.Diagnostics.StackTrace().GetFrame(2).GetMethod().ToString());
            _xtw.WriteEndElement();
            _xtw.WriteStartElement("Message");
            _xtw.WriteString(txt);
            _xtw.WriteEndElement();
            _xtw.WriteEndElement();
            _xtw.Flush();
        }
        #endregion
    }
}
