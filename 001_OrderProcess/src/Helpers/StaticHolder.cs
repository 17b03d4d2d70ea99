using System;
using System.IO;

namespace OrderProcess.Helpers
{
    /// <summary>
    /// The program's name, folders and the file names of the DAZzle runs.
    /// </summary>
    public static class StaticHolder
    {
        public const string ProductName = "Order Process";

        /// <summary>
        /// The help pages shipped beside the program.
        /// </summary>
        public static string ProductHelpSite
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help.html"); }
        }

        /// <summary>
        /// Orders, settings, logs and DAZzle files live here; created when first asked for.
        /// </summary>
        public static string WorkingDirectory
        {
            get { return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ProductName)).FullName; }
        }

        public static string BackupFolder
        {
            get { return Directory.CreateDirectory(Path.Combine(WorkingDirectory, "Backup")).FullName; }
        }

        /// <summary>
        /// The layout DAZzle verifies addresses with.
        /// </summary>
        public static string DazzleLayoutFileName
        {
            get { return GetDazzleLayoutFilePath("AddressVerification"); }
        }

        public static string GetDazzleLayoutFilePath(string layoutName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Layouts", layoutName + ".lyt");
        }

        public static string InputToDazzleXmlFileName(long postfix)
        {
            return Path.Combine(WorkingDirectory, "DazzleInput" + postfix + ".xml");
        }

        public static string DazzleOutputXmlFileName(long postfix)
        {
            return Path.Combine(WorkingDirectory, "DazzleOutput" + postfix + ".xml");
        }

        public static string DazzleAddressVerificationOutputXmlFileName(long postfix)
        {
            return Path.Combine(WorkingDirectory, "DazzleAddressOutput" + postfix + ".xml");
        }
    }
}
