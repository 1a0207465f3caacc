/*
 * Reads a delimited text file into rows keyed by column name. The header line picks the delimiter:
 * semicolon first, and tab if the semicolon split gives only one column. Every later line must
 * split into exactly as many fields as the header has columns. Values are kept as strings, each
 * with one pair of enclosing quotes stripped.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System;
using SW.Common.Exceptions;

namespace SW.Common.Helpers
{
    public static class CsvReaderHelper
    {
        static readonly char[] DELIMITER_SEMICOLON = new[] { ';' };
        static readonly char[] DELIMITER_TAB = new[] { '\t' };

        public static List<Dictionary<string, object>> Read(string fileName, out List<string> columns)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException("fileName");
            if (!File.Exists(fileName))
                throw new FileNotFoundException(fileName);

            var result = new List<Dictionary<string, object>>();

            using (var reader = new StreamReader(File.OpenRead(fileName)))
            {
                var delimiter = DELIMITER_SEMICOLON;

                var headerLine = reader.ReadLine();
                // Splitting is plain, so a delimiter inside a quoted field still splits it. For
                // example, a header of a;b gives columns a and b, while a header separated only by
                // a tab gives one column and triggers the tab retry below.
                columns = headerLine.Split(delimiter).ToList();

                // if columns dont split, try tab
                if (columns.Count <= 1)
                {
                    delimiter = DELIMITER_TAB;
                    columns = headerLine.Split(delimiter).ToList();

                }

                //kill quotes around
                for (var i = 0; i < columns.Count; i++)
                {
                    columns[i] = StripQuotes(columns[i]);
                }

                var count = 0;
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    var dictionary = new Dictionary<string, object>();
                    var values = line.Split(delimiter);

                    // count is the zero-based index of the data row, so a bad first row after the
                    // header is reported as #0.
                    if (values.Length != columns.Count)
                        throw new ConfigException("Invalid row detected: #" + count);

                    for (var i = 0; i < values.Length; i++)
                    {
                        // If a column name appears twice, the value of its last occurrence wins.
                        dictionary[columns[i]] = StripQuotes(values[i]);
                    }
                    result.Add(dictionary);
                    count++;
                }
            }

            return result;
        }

        private static string StripQuotes(string value)
        {
            if (value.StartsWith("\"") && value.EndsWith("\""))
            {
                value = value.Substring(1, value.Length - 2);
            }
            return value;
        }
    }
}
