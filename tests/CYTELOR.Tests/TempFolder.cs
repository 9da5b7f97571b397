/*
 * Gives each test its own uniquely named folder under the temp path, plus a helper that writes a
 * text file inside it and creates any missing subfolders. The whole tree is deleted on Dispose.
 */
using System;
using System.IO;

namespace CYTELOR.Tests
{
    /// <summary>
    /// A new folder under the temp path, deleted on Dispose
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cytelor-" + Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public string File(string name, string content)
        {
            var path = System.IO.Path.Combine(Path, name);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
