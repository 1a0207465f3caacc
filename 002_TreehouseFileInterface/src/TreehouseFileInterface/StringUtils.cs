/*
 * Looks up WPF application resources as strings, with fixed fallback text, and indents
 * configuration names by their nesting depth.
 */
using System.Windows;

namespace TreehouseFileInterface
{
    public class StringUtils
    {
        public static string FindResource(object objectIn)
        {
            try
            {
                // Any failure, including a missing key or no current application, returns the
                // fallback text instead of throwing.
                return Application.Current.FindResource(objectIn).ToString();
            }
            catch (System.Exception)
            {
                return "Localized resource string not available for this key!!"; 
            }
        }

        public static string GetDecoratedConfigName( TreehouseModel.Configuration config )
        {
            if( config == null )
            {
                return "";
            }

            // Depth counts ancestors: a configuration with a parent and a grandparent gets four
            // spaces of prefix, and a root gets none.
            int depth = 0;
            TreehouseModel.Configuration currentConfig = config.ParentConfiguration;

            while( currentConfig != null )
            {
                ++depth;
                currentConfig = currentConfig.ParentConfiguration;
            }

            string prefix = "";
            for( int i = 0; i < depth; ++i )
            {
                prefix += "  ";
            }

            return prefix + config.Name;
        }
    }
}
