/*
 * Records the version name, folder path and executable path of one installed Mystique version; the
 * constructor takes them in that order.
 */
namespace PB_Menu.Util.Models
{
    public class MystiqueInfo
    {
        public string VersionName { get; set; }
        public string FolderPath { get; set; }
        public string ExePath { get; set; }

        public MystiqueInfo(string name, string folderPath, string exePath)
        {
            VersionName = name;
            FolderPath = folderPath;
            ExePath = exePath;
        }
    }
}
