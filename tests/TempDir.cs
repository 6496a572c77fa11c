/*
 * Supplies isolated file-system space for tests, with File writing fixture files at relative paths
 * inside the folder.
 */
using System;
using System.IO;

namespace PBMenu.Tests
{
    /// <summary>
    /// A fresh folder under the temp path, removed with its content on Dispose.
    /// </summary>
    public sealed class TempDir : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so each instance gets its own folder.
        /// </summary>
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pbmenu-tests-" + Guid.NewGuid().ToString("N"));

        public TempDir()
        {
            Directory.CreateDirectory(Path);
        }

        public string File(string relativePath, string content = "")
        {
            var path = System.IO.Path.Combine(Path, relativePath);
            // Creates any missing parent folders, so relativePath may include subfolders.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            // Only IOException is swallowed, for example a file still held open; other exceptions
            // still propagate.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
