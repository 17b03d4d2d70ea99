/*
 * Checks the listing helpers against the working folders set in the test App.config, which put
 * documents under test-data and the working path under test-data/listing. The tests cover EAN to
 * ISBN-10 conversion, folder creation, moving files under a date prefix, naming history files, SD
 * card detection, copying, retrying file operations, the GoToFront and GoToBack round trip and XML
 * history saving. Tests that write files use Guid names or Guid folders so repeated runs do not
 * collide. The history tests read the mwsHistory folder under the working path directly.
 */
using System;
using System.IO;
using System.Linq;
using Listing.Utils;
using ListingUtil;
using Xunit;

namespace Tests
{
    public class ListingUtilTests
    {
        /// <summary>
        /// Only 978 and 979 EAN-13 codes convert: 9780306406157 drops 978 and its last digit to
        /// give 030640615, and the ISBN-10 weights 10 down to 2 sum to 130; 130 mod 11 is 9, so the
        /// check digit is 11 - 9 = 2. A remainder that calls for 10 gives X. A 12-digit code or
        /// another prefix returns false and leaves the ref argument unchanged.
        /// </summary>
        [Theory]
        [InlineData("9780306406157", true, "0306406152")]
        [InlineData("9780804429573", true, "080442957X")]
        [InlineData("9790000000001", true, "0000000000")]
        [InlineData("978030640615", false, "978030640615")]
        [InlineData("4006381333931", false, "4006381333931")]
        public void DoEAN2ISBN_ConvertsIsbnPrefixesOnly(string ean, bool converted, string result)
        {
            Assert.Equal(converted, ConvertUtil.DoEAN2ISBN(ref ean));
            Assert.Equal(result, ean);
        }

        [Fact]
        public void WorkingFolders_FollowAppSettingsAndAreCreated()
        {
            // App.config: MyDocumentPath = test-data, workingDirectory = listing
            Assert.Equal(Path.GetFullPath("test-data"), Path.GetFullPath(FileUtils.GetMyDocumentPath()));
            Assert.Equal(Path.GetFullPath(Path.Combine("test-data", "listing")), Path.GetFullPath(FileUtils.GetWorkingPath()));
            // GetImportPath creates ImportHistory when it is missing, so the directory exists
            // after the call.
            Assert.True(Directory.Exists(FileUtils.GetImportPath()));
            Assert.Equal(Path.Combine(FileUtils.GetWorkingPath(), "ImportHistory"), FileUtils.GetImportPath());
        }

        [Fact]
        public void CopyAndRemoveFromSource_MovesUnderFreshDatePrefix()
        {
            string dir = Directory.CreateDirectory(Path.Combine("test-data", Guid.NewGuid().ToString())).FullName;
            // This name already carries a date prefix, and the move must replace it with today's
            // date rather than add a second one.
            string dated = Path.Combine(dir, "2020-01-02_03-04-05-PM-books.txt");
            string plain = Path.Combine(dir, "music.txt");
            File.WriteAllText(dated, "books");
            File.WriteAllText(plain, "music");

            string[] moved = FileUtils.CopyAndRemoveFromSource(new[] { new FileInfo(dated) });
            // This overload takes the target file name and the source path separately and returns
            // the new path.
            string movedPlain = FileUtils.CopyAndRemoveFromSource("music.txt", plain);

            string prefix = DateTime.Now.ToString("yyyy-MM-dd_");
            // Backslashes are turned into '/' so GetFileName finds the name on systems where '\'
            // is not a separator.
            string name = Path.GetFileName(moved[0].Replace('\\', '/'));
            Assert.StartsWith(prefix, name);
            Assert.EndsWith("-books.txt", name);
            Assert.DoesNotContain("2020-01-02", name);
            Assert.Equal("books", File.ReadAllText(moved[0]));
            Assert.EndsWith("-music.txt", movedPlain);
            Assert.Equal("music", File.ReadAllText(movedPlain));
            // Both sources must be gone afterwards, so the operation is a move and not a copy.
            Assert.False(File.Exists(dated));
            Assert.False(File.Exists(plain));
        }

        [Fact]
        public void GetFilePath_NamesHistoryFileAfterNameOrType()
        {
            string byName = FileUtils.GetFilePath("orders");
            string byObject = FileUtils.GetFilePath(new Record());
            string history = Path.Combine(FileUtils.GetWorkingPath(), "mwsHistory");

            Assert.Equal(history, Path.GetDirectoryName(byName));
            // A name passed as a string is used directly, followed by '-' and today's date prefix.
            Assert.StartsWith("orders-" + DateTime.Now.ToString("yyyy-MM-dd_"), Path.GetFileName(byName));
            // An object is named after its type's full name instead.
            Assert.StartsWith(typeof(Record).FullName + "-", Path.GetFileName(byObject));
            Assert.EndsWith(".xml", byObject);
        }

        [Fact]
        public void GetSDCardLocation_FailsWithoutDriveHoldingSignature()
        {
            // A random signature name that no drive holds, so the call must throw either way.
            string signature = Guid.NewGuid() + ".sig";
            var ex = Assert.Throws<ApplicationException>(() => FileUtils.GetSDCardLocation(signature));
            bool removable = DriveInfo.GetDrives().Any(d => d.DriveType == DriveType.Removable && d.IsReady);
            // The message depends on whether a ready removable drive exists: with one, it names
            // the missing signature; without one, it reports that no card was found.
            Assert.Equal(removable ? "SD card does not contain " + signature + "\r\nPlease use SD card from your PDA" : "NO SD card is detected", ex.Message);
        }

        [Fact]
        public void CopySmallFileWithExplicitClose_CopiesBytes()
        {
            string source = Path.Combine("test-data", Guid.NewGuid() + ".bin");
            File.WriteAllBytes(source, new byte[] { 1, 2, 3, 250 });
            FileUtils.CopySmallFileWithExplicitClose(source, source + ".copy");
            Assert.Equal(new byte[] { 1, 2, 3, 250 }, File.ReadAllBytes(source + ".copy"));
        }

        [Fact]
        public void FileOperationWithSleepAndRetryUponError_RetriesUpToMax()
        {
            int calls = 0;
            // The action fails twice and succeeds on the third call, so the retries stop at 3
            // calls.
            FileUtils.FileOperationWithSleepAndRetryUponError(3, () => { if (++calls < 3) throw new IOException("busy"); });
            Assert.Equal(3, calls);

            calls = 0;
            // With a maximum of 2 retries, an action that always fails runs 3 times (once plus 2
            // retries), and the last IOException reaches the caller unchanged.
            var ex = Assert.Throws<IOException>(() => FileUtils.FileOperationWithSleepAndRetryUponError(2, () => { calls++; throw new IOException("locked"); }));
            Assert.Equal("locked", ex.Message);
            Assert.Equal(3, calls);
        }

        [Fact]
        public void GoToFrontAndBack_RoundTripWithDefaultAndGivenKey()
        {
            // With no key given, the default key and IV are used; the hidden text must differ from
            // the input and come back intact.
            string hidden = GotoUtil.GoToFront("seller password");
            Assert.NotEqual("seller password", hidden);
            Assert.Equal("seller password", GotoUtil.GoToBack(hidden));

            // An explicit key and IV give different output from the defaults, and only the same
            // pair reverses it.
            string withKey = GotoUtil.GoToFront("seller password", "abcdefgh", "12345678");
            Assert.NotEqual(hidden, withKey);
            Assert.Equal("seller password", GotoUtil.GoToBack(withKey, "abcdefgh", "12345678"));
        }

        [Fact]
        public void SaveObj_WritesObjectAsXmlHistory()
        {
            // SerializationHelper.Load builds its folder from the assembly's CodeBase URI, which
            // only parses on Windows, so the saved file is read back here directly.
            var record = new Record { Sku = "BK-" + Guid.NewGuid(), Quantity = 4 };
            FileUtils.SaveObj(record);

            // Earlier runs leave files with the same type prefix, so the file is picked by the
            // random Sku it contains.
            var saved = new DirectoryInfo(Path.Combine(FileUtils.GetWorkingPath(), "mwsHistory")).GetFiles(typeof(Record).FullName + "-*.xml")
                .Single(f => File.ReadAllText(f.FullName).Contains(record.Sku));
            using (var reader = saved.OpenText())
            {
                var loaded = (Record)new System.Xml.Serialization.XmlSerializer(typeof(Record)).Deserialize(reader);
                Assert.Equal(record.Sku, loaded.Sku);
                Assert.Equal(4, loaded.Quantity);
            }

            // An object XmlSerializer cannot write is reported, not taken as saved.
            Assert.Throws<InvalidOperationException>(() => FileUtils.SaveObj(new TaggedRecord()));
        }

        /// <summary>
        /// Public, with public read and write properties, as XmlSerializer needs for both writing
        /// and reading back.
        /// </summary>
        public class Record
        {
            public string Sku { get; set; }
            public int Quantity { get; set; }
        }

        public class TaggedRecord
        {
            public System.Collections.Generic.Dictionary<string, string> Tags { get; set; }
        }
    }
}
