using System;
using System.IO;
using System.Linq;
using Listing.Utils;
using ListingUtil;

namespace ListingUtilExample
{
    /// <summary>
    /// Runs ListingUtil on what the command line gives it:
    /// dotnet run --project 002_ListingUtil/example -- EAN TEXT FILE
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // The three arguments are an EAN, a text to encrypt and a file to move. Fewer exits
            // with 1.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: ListingUtilExample EAN TEXT FILE");
                return 1;
            }

            string isbn = args[0];
            // isbn is replaced only when the EAN converts; otherwise it keeps the input.
            bool converted = ConvertUtil.DoEAN2ISBN(ref isbn);
            Console.WriteLine("EAN {0} -> {1}", args[0], converted ? "ISBN " + isbn : "not an ISBN");

            string secret = GotoUtil.GoToFront(args[1]);
            Console.WriteLine("Encrypted: {0}", secret);
            Console.WriteLine("Decrypted: {0}", GotoUtil.GoToBack(secret));

            var source = new FileInfo(args[2]);
            // The file leaves its folder. The returned array holds one new path per file given.
            Console.WriteLine("Moved to: {0}", FileUtils.CopyAndRemoveFromSource(new[] { source })[0]);

            FileUtils.SaveObj(new ListingRecord { Ean = args[0], Isbn = converted ? isbn : "", FileName = source.Name });
            var history = new DirectoryInfo(Path.Combine(FileUtils.GetWorkingPath(), "mwsHistory"));
            // The newest file in mwsHistory is taken as the one SaveObj just wrote. First throws
            // if the folder is empty.
            var saved = history.GetFiles().OrderByDescending(f => f.LastWriteTime).First();
            Console.WriteLine("Saved to history: {0}", saved.FullName);
            Console.WriteLine(File.ReadAllText(saved.FullName));
            return 0;
        }
    }

    public class ListingRecord
    {
        public string Ean { get; set; }
        public string Isbn { get; set; }
        public string FileName { get; set; }
    }
}
