/*
 * Records the version name, folder and executable path of one installed version; the constructor
 * takes the folder before the executable, unlike the property order.
 */
namespace PB_Menu.Util.Models
{
    public class PandorasBoxInfo
    {
        public string VersionName { get; set; }
        public string ExePath { get; set; }
        public string FolderPath { get; set; }

        public PandorasBoxInfo(string name, string folderPath, string exePath)
        {
            VersionName = name;
            FolderPath = folderPath;
            ExePath = exePath;
        }
    }
}
