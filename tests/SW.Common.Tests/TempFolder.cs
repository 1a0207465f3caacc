/*
 * Gives each test its own randomly named temp directory, writes named files into it, and deletes
 * the whole tree on dispose.
 */
using System;
using System.IO;

namespace SW.Common.Tests
{
    /// <summary>
    /// A fresh folder under the temp path, removed on dispose.
    /// </summary>
    sealed class TempFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "swc-" + Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        /// <summary>
        /// Overwrites any file of that name and returns its full path.
        /// </summary>
        public string File(string name, string text)
        {
            string file = System.IO.Path.Combine(Path, name);
            System.IO.File.WriteAllText(file, text);
            return file;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
