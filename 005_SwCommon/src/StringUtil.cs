/*
 * Stateless text helpers for formatting collections, parsing property names and file names, making
 * names usable on the file system, and building regular expressions. CompareDictionaries depends
 * on PropertyComparer from RuleEvaluator.cs, so a value that goes from null to blank, or from
 * blank to null, does not count as a change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SW.Common.Helpers.Validate;
using SW.Common.Exceptions;

namespace SW.Common
{
    public class StringUtil
    {
        public static string DictionaryToString(Dictionary<string, object> dictionary)
        {
            // Every value must be non-null, because ToString is called on each one.
            return string.Join(", ", dictionary.Select(m => m.Key + ":" + m.Value.ToString()).ToArray());
        }

        public static string DictionaryToString(Dictionary<string, string> dictionary)
        {
            return string.Join(", ", dictionary.Select(m => m.Key + ":" + m.Value.ToString()).ToArray());
        }

        /// <summary>
        /// A null list gives empty text, and string.Join writes null items as empty text.
        /// </summary>
        public static string ListToString<T>(List<T> list, string separator = ",")
        {
            if (list == null)
                return string.Empty;
            return string.Join(separator, list);
        }

        public static List<string> StringToList(string inputString, string separator = ",")
        {
            List<string> valList = new List<string>();
            if (string.IsNullOrWhiteSpace(inputString))
                return valList;
            // Each character of separator is a split point, so ",;" splits on either one. Items
            // are trimmed but empty ones are kept, so "a,,b" gives a, an empty item, and b.
            valList.AddRange(inputString.Split(separator.ToCharArray()).Select(s => s.Trim()));
            return valList;
        }

        public static Dictionary<string, object> CompareDictionaries(Dictionary<string, object> newValues, Dictionary<string, object> currentValues)
        {
            // Except keeps the entries of newValues that have no equal entry in currentValues, so
            // keys found only in currentValues are never reported. Example: new {A:1, B:null}
            // against current {A:1, B:""} gives an empty result.
            var modifiedValues = newValues.Except(currentValues, new PropertyComparer());
            return modifiedValues.ToDictionary(o => o.Key, o => o.Value);
        }

        public static string MakeValidFileName(string name)
        {
            // The first alternative also removes trailing dots along with any invalid characters
            // before them. Example: a:b?.. becomes a_b_.
            string invalidChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            string invalidReStr = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidChars);
            name = Regex.Replace(name, invalidReStr, "_").Trim();
            return name;
        }

        public static string MakeValidPathName(string name)
        {
            string invalidChars = Regex.Escape(new string(Path.GetInvalidPathChars()));
            // Colon and slash are added to the invalid path characters, but backslash stays
            // allowed so folder separators survive. Unlike MakeValidFileName, the result is not
            // trimmed.
            invalidChars += @":/";
            string invalidReStr = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidChars);
            return Regex.Replace(name, invalidReStr, "_");
        }

        public static T GetPropertyCodeAndVariable<T>(string propertyName, out string variable, out string language)
        {
            try
            {
                // The input has the form Code, Code:variable, or Code:variable:language. With at
                // most three parts, any further colons stay inside the language text.
                var data = propertyName.Split(new[] { ':' }, 3);
                var prop = data[0];
                // The code part must name a member of T; the case is ignored. Any failure falls
                // through to the catch, which returns default(T) with both outputs null.
                T val = (T)Enum.Parse(typeof(T), prop, true);

                variable = null;
                language = null;

                if (data.Length > 1 && !string.IsNullOrEmpty(data[1]))
                {
                    // For DescriptionLang, the second part is a language rather than a variable.
                    if ("DescriptionLang".EqualsWith(prop))
                    {
                        language = data[1];
                    }
                    else
                    {
                        variable = data[1];
                    }
                }
                if (data.Length > 2 && !string.IsNullOrEmpty(data[2]))
                {
                    language = data[2];
                }
                return val;
            }
            catch (Exception ex)
            {
                variable = null;
                language = null;
                return default(T);
            }
        }

        public static T GetPropertyCodeAndVariable<T>(string propertyName, out string variable)
        {
            return GetPropertyCodeAndVariable<T>(propertyName, out variable, out _);
        }

        public static string GetVariableName(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
                return expression;
            // Only a dot after the first character counts, so .x and abc are returned unchanged,
            // and a.b.c gives b.c.
            int indexOfDot = expression.IndexOf(".");
            if (indexOfDot <= 0)
                return expression;

            return expression.Substring(indexOfDot + 1);
        }

        public static string GetFileNameWithoutExtensions(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return fileName;

            // Removes the folder and at most two extensions, so a.tar.gz gives a and a.b.c.d gives
            // a.b.
            string fileNameWithoutExtensions = Path.GetFileNameWithoutExtension(fileName.Trim());

            if (fileNameWithoutExtensions.Contains("."))
                fileNameWithoutExtensions = Path.GetFileNameWithoutExtension(fileNameWithoutExtensions);

            return fileNameWithoutExtensions;
        }

        public static string GetFileExtensions(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return fileName;

            string extension = fileName.Trim();
            string rest = extension;

            int index = fileName.LastIndexOf(".");
            // A dot at position 0 does not count, so .bashrc gives empty text, file.txt gives
            // .txt, and a.tar.gz gives .tar.gz.
            if (index <= 0)
                return "";

            extension = fileName.Substring(index);
            rest = fileName.Substring(0, index);

            index = rest.LastIndexOf(".");
            if (index <= 0)
                return extension;

            extension = rest.Substring(index) + extension;

            return extension;
        }

        /// <summary>
        /// First collapses runs of stars, and question marks that touch a star, into a single star,
        /// so a?*b becomes a*b.
        /// </summary>
        public static string ConvertWildcardToRegexp(string wildcard)
        {
            StringBuilder sb = new StringBuilder(wildcard);
            while (sb.ToString().IndexOf("?*") != -1) sb.Replace("?*", "*");
            while (sb.ToString().IndexOf("*?") != -1) sb.Replace("*?", "*");
            while (sb.ToString().IndexOf("**") != -1) sb.Replace("**", "*");

            if (sb.ToString().Equals("*"))
            {
                return ".*";
            }
            else
            {
                // Dots are escaped before stars are mapped, so the dot in the inserted .* stays a
                // wildcard. Example: *.txt gives \b.*\.txt\b.
                sb.Replace(".", "\\.");
                sb.Replace("*", ".*");
                sb.Replace("?", ".");
                sb.Insert(0, "\\b");
                sb.Append("\\b");
            }
            return sb.ToString();
        }

        public static string FormatTimeInMs(long timeInMs)
        {
            TimeSpan timespan = TimeSpan.FromMilliseconds(timeInMs);
            StringBuilder sb = new StringBuilder();
            // Once a unit is printed, every smaller unit is printed too, even when it is zero.
            // Days are folded into hours through TotalHours. Example: 3600500 gives 1 hours 0
            // minutes 0 seconds 500 Milliseconds, with a trailing space, and 0 gives 0
            // Milliseconds.
            if ((int)timespan.TotalHours != 0)
            {
                sb.Append((int)timespan.TotalHours);
                sb.Append(" ");
                sb.Append("hours");
                sb.Append(" ");
            }
            if (timespan.Minutes != 0 || sb.Length != 0)
            {
                sb.Append(timespan.Minutes);
                sb.Append(" ");
                sb.Append("minutes");
                sb.Append(" ");
            }
            if (timespan.Seconds != 0 || sb.Length != 0)
            {
                sb.Append(timespan.Seconds);
                sb.Append(" ");
                sb.Append("seconds");
                sb.Append(" ");
            }
            if (timespan.Milliseconds != 0 || sb.Length != 0)
            {
                sb.Append(timespan.Milliseconds);
                sb.Append(" ");
                sb.Append("Milliseconds");
                sb.Append(" ");
            }
            if (sb.Length == 0)
            {
                sb.Append(0);
                sb.Append(" ");
                sb.Append("Milliseconds");
            }
            return sb.ToString();
        }

        public static string ReplaceCaseInsensitive(string input, string search, string replacement)
        {
            // search is escaped so it matches literally, and each $ in replacement is doubled so
            // it is not read as a group reference. Example: input Price A, search a, replacement
            // $5 gives Price $5.
            string result = Regex.Replace(
                input,
                Regex.Escape(search),
                replacement.Replace("$", "$$"),
                RegexOptions.IgnoreCase
            );
            return result;
        }
    }
}
