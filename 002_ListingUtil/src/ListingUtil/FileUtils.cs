/*
 * Works out the program's folders under the user's documents folder, creating them as needed, and
 * offers file helpers that use them. Each path is cached in a static field on first use.
 * GetWorkingPath builds on GetMyDocumentPath, and GetImportPath and GetFilePath build on
 * GetWorkingPath, so the app settings are read only once per process. Imported files are moved
 * into ImportHistory under a new time stamp, and serialized objects get time-stamped names in
 * mwsHistory.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ListingUtil
{
    public static class FileUtils
    {
        private static string _myDocPath;
        private static string _workingPath;
        private static string _importPath;

        /// <summary>
        /// Uses the Personal special folder unless the MyDocumentPath setting is non-empty.
        /// Whichever the first call picks holds for the rest of the process.
        /// </summary>
        public static string GetMyDocumentPath()
        {
            if (_myDocPath == null)
            {

                _myDocPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                if (ConfigurationManager.AppSettings["MyDocumentPath"] != null && ConfigurationManager.AppSettings["MyDocumentPath"] != "")
                {
                    _myDocPath = ConfigurationManager.AppSettings["MyDocumentPath"];
                }
            }
            return _myDocPath;
        }

        public static string GetWorkingPath()
        {
            if (_workingPath == null)
            {
                // This name is used when workingDirectory is missing or empty; a rooted setting
                // makes Path.Combine drop the documents path.
                string strFolder = "astlisting";
                if (ConfigurationManager.AppSettings["workingDirectory"] != null && ConfigurationManager.AppSettings["workingDirectory"] != "")
                {
                    strFolder = ConfigurationManager.AppSettings["workingDirectory"];
                }

                _workingPath = Path.Combine(GetMyDocumentPath(), strFolder);
                // The folder is created only on the first call; later calls return the cached path
                // without checking it.
                if (!Directory.Exists(_workingPath))
                {
                    Directory.CreateDirectory(_workingPath);
                }
            }
            return _workingPath;
        }

        public static string GetImportPath()
        {
            if (_importPath == null)
            {
                _importPath = Path.Combine(GetWorkingPath(), "ImportHistory");
            }

            // This check runs on every call, and CreateDirectory also creates missing parents, so
            // a deleted working folder is restored here too.
            if (!Directory.Exists(_importPath))
            {
                Directory.CreateDirectory(_importPath);
            }

            return _importPath;
        }

        /// <summary>
        /// Returns the new paths in input order; if one file fails, the files before it have
        /// already been moved.
        /// </summary>
        public static string[] CopyAndRemoveFromSource(FileInfo[] sourceFiles)
        {
            List<string> rtnStrAryList = new List<string>();
            string currentFileFullPath;
            foreach (FileInfo currFileInfo in sourceFiles)
            {
                currentFileFullPath = CopyAndRemoveFromSource(currFileInfo.Name, currFileInfo.FullName);
                rtnStrAryList.Add(currentFileFullPath);
            }
            return rtnStrAryList.ToArray();
        }

        public static string CopyAndRemoveFromSource(string sourceFileName, string sourceFileFullPath)
        {
            string destinationDir = GetImportPath() + "\\";
            string fileName = sourceFileName;
            //We need to chop off the date prefix
            string strDatePrefix =@"\d{4}-\d{2}-\d{2}_\d{2}-\d{2}-\d{2}-(AM|PM)-";
            // The pattern matches the stamp this method writes, so re-importing a file replaces
            // its old stamp instead of adding a second one; it is not anchored, and Replace
            // removes every match anywhere in the name.
            Regex rgx=new Regex(strDatePrefix);
            if (rgx.IsMatch(sourceFileName))
            {
                fileName = rgx.Replace(sourceFileName, "");
            }

            // hh is the 12-hour clock, hence tt. The stamp has one-second resolution and File.Copy
            // does not overwrite, so moving two files with the same stripped name within one
            // second throws IOException.
            string destinationFileName = string.Format("{1:yyyy-MM-dd_hh-mm-ss-tt}-{0}", fileName, DateTime.Now);
            string destinationFileFullPath = Path.Combine(destinationDir, destinationFileName);

            // If the delete fails, the file exists both in ImportHistory and at the source.
            File.Copy(sourceFileFullPath, destinationFileFullPath);
            File.Delete(sourceFileFullPath);
            return destinationFileFullPath;
        }

        public static void SaveObj<T>(T obj) where T : class, new()
        {
            new SerializationHelper<T>().Save(obj);
        }

        /// <summary>
        /// Only builds the path; nothing is written.
        /// </summary>
        public static string GetFilePath(string obj)
        {
            string path = GetWorkingPath();

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            path = Path.Combine(path, "mwsHistory");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string file = string.Format("{0}-{1:yyyy-MM-dd_hh-mm-ss-tt}.xml", obj, DateTime.Now);
            path = Path.Combine(path, file);
            return path;
        }

        /// <summary>
        /// Names the file after obj's runtime type, written with its namespace; a null obj throws
        /// NullReferenceException.
        /// </summary>
        public static string GetFilePath<T>(T obj)
        {
            string path = GetWorkingPath();

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            path = Path.Combine(path, "mwsHistory");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string file = string.Format("{0}-{1:yyyy-MM-dd_hh-mm-ss-tt}.xml", obj.GetType(), DateTime.Now);
            path = Path.Combine(path, file);
            return path;
        }


        public static string GetSDCardLocation(string signatureFileName)
        {

            // Drives are tried in GetDrives order and the first whose root holds signatureFileName
            // wins; the root name, such as E:\, is returned.
            List<DriveInfo> removableDrives = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable && d.IsReady).ToList();
            if (removableDrives.Count == 0)
            {
                throw new ApplicationException("NO SD card is detected");
            }

            foreach (DriveInfo currRemovableDrive in removableDrives)
            {

                string signatureFileFullPath = Path.Combine(currRemovableDrive.Name, signatureFileName);

                if (File.Exists(signatureFileFullPath))
                {
                    return currRemovableDrive.Name;
                }
            }
            throw new ApplicationException("SD card does not contain " + signatureFileName + "\r\nPlease use SD card from your PDA");

        }

        /// <summary>
        /// There are some file corruption on our pda. So, we need an alternative File Copy.
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destPath"></param>
        public static void CopySmallFileWithExplicitClose(string sourcePath, string destPath)
        {

            // Copies the whole file through memory; the length goes through Convert.ToInt32, so
            // files over int.MaxValue bytes throw, and WriteAllBytes overwrites the destination.
            byte[] fileByt = null;

            using (FileStream fileSourceStream = File.OpenRead(sourcePath))
            {
                fileByt = new byte[fileSourceStream.Length];
                fileSourceStream.Read(fileByt, 0, Convert.ToInt32(fileSourceStream.Length));
                fileSourceStream.Close();
            }

            File.WriteAllBytes(destPath, fileByt);
        }


        /// <summary>
        /// Allows retryMax + 1 attempts: with retryMax 2, the first two failures are swallowed and
        /// a third is rethrown. The attempts run back to back, and zero or a negative value means a
        /// single attempt.
        /// </summary>
        public static void FileOperationWithSleepAndRetryUponError(int retryMax, Action action)
        {
            int retryCount = 0;
            bool isCompleted = false;

            while (!isCompleted)
            {
                try
                {
                    action();
                    isCompleted = true;
                }
                catch (Exception ex)
                {
                    retryCount++;
                    if (retryCount > retryMax)
                    {
                        throw ex;
                    }
                }
            }

        }

    }
}
