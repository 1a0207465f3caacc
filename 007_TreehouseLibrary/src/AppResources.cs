using System;
using System.Windows;

namespace TreehouseLibrary
{
    /// <summary>
    /// The viewer looks its templates, brushes and strings up through Application.Current. A
    /// native host runs no WPF Application, so one is made here, with the library's dictionaries
    /// merged into it.
    /// </summary>
    public static class AppResources
    {
        private static readonly string[] Dictionaries = { "NodeTemplates.xaml" };

        public static void EnsureApplicationResources()
        {
            if (Application.Current == null)
                new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            // A native host has no entry assembly: relative pack URIs then name this library.
            if (System.Reflection.Assembly.GetEntryAssembly() == null && Application.ResourceAssembly == null)
                Application.ResourceAssembly = typeof(AppResources).Assembly;

            foreach (string name in Dictionaries)
            {
                var source = new Uri("/TreehouseLibrary;component/" + name, UriKind.Relative);
                bool merged = false;
                foreach (ResourceDictionary d in Application.Current.Resources.MergedDictionaries)
                    merged |= d.Source == source;
                if (!merged)
                    Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = source });
            }
        }
    }
}
