/*
 * Loads WPF string resources from XAML dictionaries in the SW.Common.Resources assembly and looks
 * strings up by key. English (en-US) is always loaded. A language dictionary chosen by the thread
 * culture is merged after it, so its entries take precedence and missing keys fall back to
 * English. currLanguage steers that choice through SetCurrentCulture, and it must be set before
 * the first GetResourceString call because the cache is built only once. An AssemblyResolve
 * handler lets the resource assembly be found next to this library.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using SW.Common.Configs;
using SW.Common.Logger;

namespace SW.Common.Helpers
{
    static public class ResourceHelper
    {
        /// <summary>
        /// The cache is built on the first lookup and never rebuilt, so later changes to
        /// currLanguage do not affect it.
        /// </summary>
        private static ResourceDictionary _cachedResources = null;
        static Interfaces.ILog logger = LogManager.GetLogger("ResourceHelper");
        public static string _currLanguage = "en-US";
        public static string currLanguage { get { return _currLanguage; } set { _currLanguage = value; } }

        public static string GetResourceString(string key)
        {
            if (_cachedResources == null)
            {
                _cachedResources = new ResourceDictionary();
                LoadResources(_cachedResources);
            }

            // A missing key gives null, which the formatting overload turns into a placeholder
            // message.
            return (string)_cachedResources[key];
        }

        public static string GetResourceString(string key, params Object[] args)
        {
            // 1. get resources localization resource and substitute  
            var format = GetResourceString(key);
            // 2. if localized string wasn't found use key name as string format  
            if (format == null)
            {
                // Example: key "Foo" with args 1 and 2 builds "[Not Found Resource key]: Foo, arg0
                // = {0}, arg1 = {1}", which is formatted below to "..., arg0 = 1, arg1 = 2".
                format = "[Not Found Resource key]: " + key;
                for (int i = 0; i < args?.Length; i++)
                {
                    format += string.Format(", arg{0} = {{{1}}}", i, i);
                }
            }

            // Without args the string is returned as is, so braces in a resource need no escaping
            // on this path.
            if (args == null || args.Length == 0) return format;  //arguments are null so, no need to format

            // 3. format string using argumens - C# 4.0 approach  
            return string.Format(format, args);
        }

        public static void SetCurrentCulture()
        {
            // Maps short language codes to specific cultures. Any other value, including the
            // default "en-US", leaves the thread culture unchanged. Only CurrentCulture is set,
            // not the UI culture.
            switch (currLanguage)
            {
                case "zh-TW":
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-TW");
                    break;
                case "zh":
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
                    break;
                case "cs":
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("cs-CZ");
                    break;
                case "fr":
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                    break;
                case "it":
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
                    break;
                case "ja":
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("ja-JP");
                    break;
                case "pl":
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");
                    break;
                case "ko":
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("ko-KR");
                    break;
                case "ru":
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
                    break;
                case "es":
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
                    break;
                case "pt":
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
                    break;
                case "tr":
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
                    break;
                case "de":
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                    break;
            }
        }

        public static void LoadResources(ResourceDictionary destinationResources)
        {
            if (destinationResources == null)
                throw new ArgumentNullException("destinationResources");

            SetupResourceLibResolver();

            ResourceDictionary enResourcesDict = new ResourceDictionary();
            // The English pack is loaded whatever the language and serves as the base that every
            // lookup falls back to.
            FillDictionarySources("en-US", enResourcesDict);

            // With "en", the thread keeps its existing culture, so on a de-DE machine the German
            // pack is still picked below.
            if (currLanguage != "en")
                SetCurrentCulture();

            ResourceDictionary resourcesDict = new ResourceDictionary();
            bool isOK = false;

            try
            {
                // Only these culture names load a language pack. Any other, such as en-US, leaves
                // resourcesDict without a Source, and the English-only branch runs.
                switch (Thread.CurrentThread.CurrentCulture.ToString())
                {
                    case "zh-TW":
                    case "zh-CN":
                    case "cs-CZ":
                    case "fr-FR":
                    case "it-IT":
                    case "ja-JP":
                    case "pl-PL":
                    case "pt-BR":
                    case "ko-KR":
                    case "ru-RU":
                    case "es-ES":
                    case "tr-TR":
                    case "de-DE":
                        FillDictionarySources(Thread.CurrentThread.CurrentCulture.ToString(), resourcesDict);
                        break;
                    default:
                        break;
                }

                isOK = true;
            }
            catch (Exception ex)
            {
                logger.Debug("LoadResources thrown exception: $"+ex.ToString());
            }

            if (isOK && (resourcesDict.Source != null))
            {
                logger.Debug($"Loading resources: {enResourcesDict.Count} from 'en' resource pack and {resourcesDict.Count} from language pack");

                // Order matters: WPF searches merged dictionaries from last to first, so language
                // entries override the English ones.
                destinationResources.MergedDictionaries.Add(enResourcesDict);
                destinationResources.MergedDictionaries.Add(resourcesDict);
            }
            else
            {
                try
                {
                    logger.Debug($"Loading resources: {enResourcesDict.Count} from 'en' resource pack");
                    destinationResources.MergedDictionaries.Add(enResourcesDict);
                }
                catch (Exception ex)
                {
                    logger.Debug("MergedDictionaries thrown exception: $" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Финт ушами, позволяющий делить библиотеку с локалиами на разные языки
        /// и вытаскивать из папки запуска вместо билиотеки из GAC или Directory.GetCurrentDirectory
        /// </summary>
        static Assembly LoadFromSameFolder(object sender, ResolveEventArgs args)
        {
            // Looks beside this library rather than in the current directory. Returning null
            // leaves resolution to the runtime's normal handling.
            string folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string assemblyPath = Path.Combine(folderPath, new AssemblyName(args.Name).Name + ".dll");

            if (!File.Exists(assemblyPath))
                return null;

            logger.Debug("ResourceHelper. Resource Lib " + assemblyPath + " is found. Loading");
            return Assembly.LoadFrom(assemblyPath);
        }

        private static void SetupResourceLibResolver()
        {
            AppDomain.CurrentDomain.AssemblyResolve += LoadFromSameFolder;
        }

        private static void FillDictionarySources(string lang, ResourceDictionary destinationResources)
        {
            try
            {
                logger.Debug("ResourceHelper. Current directory is " + Directory.GetCurrentDirectory());

                logger.Debug("ResourceHelper. Loading resources for language " + lang);

                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(System.Windows.Application).TypeHandle);

                string packUri = "pack://application:,,,/SW.Common.Resources;component/Resource/StringResources." + lang + ".xaml";
                logger.Debug("ResourceHelper. Trying to load resource from " + packUri);
                // Assigning Source loads the XAML at once; for lang "de-DE" it reads
                // Resource/StringResources.de-DE.xaml. Any failure is only logged, not rethrown.
                destinationResources.Source = new Uri(packUri, UriKind.Absolute);
            }
            catch (Exception ex)
            {
                logger.Debug("FillDictionarySources thrown exception: $" + ex.ToString());
            }
        }
    }
}
