/*
 * Expands environment variables and the %ExeDir% placeholder in path strings. Environment
 * variables are expanded first. %ExeDir% then becomes the directory of the entry assembly, or of
 * this assembly when there is no entry assembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace SW.Common.Helpers
{
    public class PathHelper
    {
        public static readonly string DIR_EXE_KEY = "%ExeDir%";

        public static string ResolveEnvVariables(string input)
        {
            return ExpandExeDirectory(Environment.ExpandEnvironmentVariables(input));
        }

        public static string ExpandExeDirectory( string directoryPath )
        {
            // Detection ignores case, but the replacements below cover only three spellings:
            // %ExeDir%, %EXEDIR% and %exedir%.
            if( -1 != directoryPath.IndexOf( DIR_EXE_KEY, StringComparison.OrdinalIgnoreCase ) )
            {                
                try
                {
                    // CodeBase is a file URI, and Uri.LocalPath turns its directory part back into
                    // a local path.
                    var exePath = new Uri( Path.GetDirectoryName(
                                                  (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).CodeBase
                                                ) ).LocalPath;
                    directoryPath = directoryPath.Replace( DIR_EXE_KEY, exePath);
                    directoryPath = directoryPath.Replace(DIR_EXE_KEY.ToUpperInvariant(), exePath);
                    directoryPath = directoryPath.Replace(DIR_EXE_KEY.ToLowerInvariant(), exePath);
                }
                catch( Exception )
                {
                    // couldn't get exe's path, use current dir instead
                    directoryPath = directoryPath.Replace(DIR_EXE_KEY, ".");
                }
            }
            return directoryPath;
        }
    }
}
