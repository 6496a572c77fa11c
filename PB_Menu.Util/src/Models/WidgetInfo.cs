/*
 * Records the version name, folder path, executable path and parsed WdVersion of one installed WD
 * build, all supplied through the constructor.
 */
using Sellaza.Core.Models;

namespace PB_Menu.Util.Models
{
    public class WidgetInfo
    {
        public WidgetInfo(string name, string folderPath, string exePath, WdVersion version)
        {
            VersionName = name;
            FolderPath = folderPath;
            ExePath = exePath;
            Version = version;
        }

        public string VersionName { get; set; }
        public string ExePath { get; set; }
        public string FolderPath { get; set; }
        public WdVersion Version { get; set; }
    }
}
