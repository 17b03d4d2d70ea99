using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace OrderProcess.Helpers
{
    /// <summary>
    /// One line of a delimited text file.
    /// </summary>
    public class CsvRow : List<string>
    {
    }

    /// <summary>
    /// Writes comma-separated rows; a value holding a comma, quote or line break is quoted.
    /// </summary>
    public class CsvFileWriter : StreamWriter
    {
        public CsvFileWriter(string filePath)
            : base(filePath)
        {
        }

        public void WriteRow(CsvRow row)
        {
            WriteLine(string.Join(",", row.Select(Quote)));
        }

        static string Quote(string value)
        {
            value = value ?? "";
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }

    /// <summary>
    /// Reads rows split at the given delimiter; quoted values may hold the delimiter.
    /// </summary>
    public class CsvFileReader : StreamReader
    {
        readonly string delimiter;

        public CsvFileReader(string filePath, string delimiter)
            : base(filePath)
        {
            this.delimiter = delimiter;
        }

        /// <summary>
        /// Fills the row with the next line's values; false at the end of the file.
        /// </summary>
        public bool ReadRow(CsvRow row)
        {
            string line = ReadLine();
            if (line == null)
            {
                return false;
            }

            row.Clear();
            var value = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"' && (quoted || value.Length == 0))
                {
                    if (quoted && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        value.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = !quoted;
                    }
                }
                else if (!quoted && string.CompareOrdinal(line, i, delimiter, 0, delimiter.Length) == 0)
                {
                    row.Add(value.ToString());
                    value.Clear();
                    i += delimiter.Length - 1;
                }
                else
                {
                    value.Append(line[i]);
                }
            }
            row.Add(value.ToString());
            return true;
        }
    }
}
