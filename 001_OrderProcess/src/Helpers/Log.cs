using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace OrderProcess.Helpers
{
    /// <summary>
    /// The error log: each error goes to the day's Error.log text file and to the session's XML
    /// error file in the working directory.
    /// </summary>
    public static class Log
    {
        static readonly object sync = new object();
        static ErrorLogWriter errorWriter;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogError(string message, Exception ex, string userID = "")
        {
            string text = string.Format("{0} (user: {1}) {2}", message, userID, ex);
            string directory = StaticHolder.WorkingDirectory;
            Logger.WriteMessage(DateTime.Now.ToString(CultureInfo.InvariantCulture), text, Path.Combine(directory, ReallySimpleLog.GetFilenameYYYMMDD("Error", ".log")), directory);
            lock (sync)
            {
                if (errorWriter == null)
                {
                    errorWriter = new ErrorLogWriter(Path.Combine(directory, string.Format("Errors{0:yyyyMMddHHmmss}.xml", DateTime.Now)));
                }
            }
            // Called from here so that the writer records LogError's caller as the error's class.
            errorWriter.WriteLine(text);
        }
    }
}
