using System.Linq;
using System.Reflection;
using SW.Common.Configs;

namespace SW.Common.Tests
{
    /// <summary>
    /// Mono has no WPF, so reading every type of SW.Common fails on its windows. The config loaders
    /// look section classes up in ConfigReflectionHelper's type cache: it is filled here with the
    /// types that load.
    /// </summary>
    static class LoadableTypes
    {
        public static void Seed()
        {
            var cache = typeof(ConfigReflectionHelper).GetField("_allClasses", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                cache.SetValue(null, typeof(ConfigReflectionHelper).Assembly.GetTypes());
            }
            catch (ReflectionTypeLoadException ex)
            {
                cache.SetValue(null, ex.Types.Where(t => t != null).ToArray());
            }
        }
    }
}
