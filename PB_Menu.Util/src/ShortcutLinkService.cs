using System.IO;
using IWshRuntimeLibrary;

namespace PB_Menu.Util
{
    /// <summary>
    /// Writes the .lnk shortcuts that the menu starts applications through.
    /// </summary>
    public class ShortcutLinkService
    {
        /// <summary>
        /// Writes directory\name.lnk pointing at target; an existing shortcut of that name is
        /// replaced.
        /// </summary>
        public void CreateShortCut(string name, string directory, string target, string workingDirectory, string arguments)
        {
            Directory.CreateDirectory(directory);
            var shell = new WshShell();
            var shortcut = (IWshShortcut)shell.CreateShortcut(Path.Combine(directory, name + ".lnk"));
            shortcut.TargetPath = target;
            shortcut.WorkingDirectory = workingDirectory;
            shortcut.Arguments = arguments;
            shortcut.Save();
        }

        /// <summary>
        /// Newer versions ship the dome tool as PandorasBoxFulldomeConverter.exe instead of
        /// PandorasBoxDomeMaster.exe.
        /// </summary>
        public bool IsMasterTermRemoved(string path)
        {
            return System.IO.File.Exists(Path.Combine(path, "data", "tools", "PandorasBoxFulldomeConverter.exe"));
        }
    }
}
