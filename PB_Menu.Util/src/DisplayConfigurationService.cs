/*
 * Lists, saves and deletes display and EDID configuration through the static Driver calls, and
 * looks up the GPUs this works on. Fixed EDID files are read from a folder under the root path,
 * and custom ones are read from and written to a folder under the data path. The custom folder is
 * created the first time any method needs it. GetDisplayInfos builds one DisplayData per display
 * location, joining the driver's modes, the saved EDID files from GetFixEdidConfigs and the live
 * arrangement. GetDisplayInfos also stores that arrangement in Arrangements.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PB_Menu.Util.Models;

namespace PB_Menu.Util
{
    public class DisplayConfigurationService
    {        
        /// <summary>
        /// Folder of EDID files that is only read, built from the root path in the constructor.
        /// </summary>
        private readonly string _fixedEdidPath;        
        /// <summary>
        /// Folder for EDID files that SaveFixEdidConfig writes and DeleteFixEdidConfig removes.
        /// </summary>
        private readonly string _customEdidPath;

        
        /// <summary>
        /// Matched by substring against the first GPU's name in IsGpuSupported, so any name that
        /// contains one of these entries counts.
        /// </summary>
        private readonly string[] SupportedGpus =
        {
            "Quadro M4000",
            "Quadro P4000",
            "Quadro P1000",
            "Quadro P400",
            "Quadro RTX 4000",
            "Quadro RTX 6000",
            "RTX A2000",
            "RTX A4000",
            "RTX A6000",
            "RTX 4000 Ada",
            "RTX 6000 Ada",
            "T1000"
        };

        /// <summary>
        /// Both folder paths are only combined here; nothing on disk is checked or created until a
        /// method runs.
        /// </summary>
        public DisplayConfigurationService(string dataPath, string rootPath)
        {
            _fixedEdidPath = Path.Combine(rootPath, "QuadroEdids");
            _customEdidPath = Path.Combine(dataPath, "Stock Assets", "CustomEdids");
        }
        /// <summary>
        /// True only with one or two physical GPUs, and only if the first GPU's name contains one
        /// of the entries in SupportedGpus; the name of a second GPU is not checked.
        /// </summary>
        public bool IsGpuSupported()
        {
            var physicalGpus = Driver.GetPhysicalGpus();
            return (physicalGpus.Length == 1 || physicalGpus.Length == 2) && SupportedGpus.Any(physicalGpus[0].GetName().Contains);
        }


        /// <summary>
        /// Gets a list of EDIDs.
        /// </summary>
        public List<DisplayConfigData> GetEdids()
        {
            // Holds one entry for each display that is connected, in use, has an EDID and is found
            // in the current arrangement.
            List<DisplayConfigData> edids = new List<DisplayConfigData>();
            DisplayGroup[] arrangements = Driver.GetArrangement();
            // Counts from 1 and is used only in the display name, to tell GPUs with the same name
            // apart.
            int gpuIndex = 0;
            foreach (Gpu gpu in Driver.GetPhysicalGpus())
            {
                gpuIndex++;
                foreach (Display display in gpu.GetDisplays())
                {
                    if (display.IsConnected && display.IsInUse)
                    {
                        Edid edid = display.GetEdid();
                        if (edid != null)
                        {
                            // The arrangement group that holds this display supplies the refresh
                            // rate; the display's own entry in that group supplies the width and
                            // height.
                            DisplayGroup thisArrangement =
                            arrangements.FirstOrDefault(g => g.Displays.Any(d => d.Display.DisplayId == display.DisplayId));

                            // Get the timing of this display.
                            DisplayConfiguration config = thisArrangement?.Displays.FirstOrDefault(d => d.Display.DisplayId == display.DisplayId);
                            // A display that is in use but missing from every arrangement is
                            // skipped.
                            if (config != null)
                            {
                                // Outputs are numbered from 1: with several GPUs, display Id 0 on the
                                // second GPU gives "Output 1 on <name> (2)", with one GPU "Output 1".
                                string name = Driver.GetPhysicalGpus().Count() > 1 ? 
                                    $"Output {display.Id + 1} on {gpu.GetName()} ({gpuIndex})" 
                                    : $"Output {display.Id + 1}";
                                // The refresh rate is first divided by 10 as an integer and then
                                // by 100 as a double, so 59940 gives 5994 and then 59.94.
                                DisplayConfigData data = new DisplayConfigData(config.Width, config.Height, thisArrangement.RefreshRate1K / 10 / 100d, false, name);
                                data.EdidString = edid.MakeCoo().ToHex();
                                edids.Add(data);
                            }
                        }
                    }
                }
            }

            return edids;
        }

        /// <summary>
        /// Creates the custom folder on demand, so callers always get back a folder that exists.
        /// </summary>
        public string GetCustomEdidPath()
        {
            if (!Directory.Exists(_customEdidPath))
            {
                Directory.CreateDirectory(_customEdidPath);
            }
            return _customEdidPath;
        }

        /// <summary>
        /// Returns false if the file named by config.FixEdidFileName is missing or cannot be
        /// deleted, and true only when it was deleted.
        /// </summary>
        public bool DeleteFixEdidConfig(DisplayConfigData config)
        {
            var path = GetCustomEdidPath();
            if (path == null)
                return false;

            string fileName = Path.Combine(path, config.FixEdidFileName);
            if (!File.Exists(fileName))
                return false;

            try
            {
                File.Delete(fileName);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces any file that already has the same name. The attributes are reset to Normal
        /// first so that a read-only file can still be deleted. Any failure, including an EDID hex
        /// string that cannot be converted, returns false.
        /// </summary>
        public bool SaveFixEdidConfig(DisplayConfigData config)
        {
            var path = GetCustomEdidPath();
            if (path == null)
                return false;

            try
            {
                string fileName = Path.Combine(path, config.FixEdidFileName);
                if (File.Exists(fileName))
                {
                    File.SetAttributes(fileName, FileAttributes.Normal);
                    File.Delete(fileName);
                }

                File.WriteAllText(fileName, Edid.FromHex(config.EdidString).ToXml());
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lazily yields one DisplayConfigData per readable .edid file. Custom files come first and
        /// the fixed folder second, so a caller sees user files before the shipped ones.
        /// </summary>
        public IEnumerable<DisplayConfigData> GetFixEdidConfigs()
        {
            // Check the CustomEdids folder first.
            var path = GetCustomEdidPath();
            if (!string.IsNullOrEmpty(path))
            {
                foreach (var file in Directory.EnumerateFiles(path))
                {
                    if (!string.IsNullOrEmpty(file))
                    {
                        Match match = Regex.Match(Path.GetFileName(file),
                            @"(?:[0-9]+_)?([0-9]+)x([0-9]+)@([0-9]+)(?:_([a-zA-Z0-9 @_\-\.]+))?\.edid");
                        if (match.Success)
                        {
                            string content = null;
                            try
                            {
                                // If the read fails, content stays null and is passed on to
                                // Edid.FromXml as it is.
                                content = File.ReadAllText(file);
                            }
                            catch (Exception)
                            {
                            }

                            Edid edid = Edid.FromXml(content);
                            if (edid != null)
                            {
                                int width = int.Parse(match.Groups[1].ToString());
                                int height = int.Parse(match.Groups[2].ToString());
                                int Hz = int.Parse(match.Groups[3].ToString());
                                string matchName = "";
                                // Groups.Count counts the pattern's groups, not the matched ones,
                                // so group 4 is read every time and gives "" when no name suffix
                                // is present.
                                if (match.Groups.Count > 4)
                                {
                                    matchName = match.Groups[4].ToString();
                                }

                                DisplayConfigData config = new DisplayConfigData(width, height, Hz, false, matchName);
                                // The file is stored as XML but handed out as hex, in the same
                                // form SaveFixEdidConfig takes back.
                                config.EdidString = edid.ToHex();
                                yield return config;
                            }
                        }
                    }
                }
            }

            // Check the QuadroEdids folder second.
            if (!string.IsNullOrEmpty(_fixedEdidPath))
            {
                foreach (var file in Directory.EnumerateFiles(_fixedEdidPath))
                {
                    if (!string.IsNullOrEmpty(file))
                    {
                        Match match = Regex.Match(Path.GetFileName(file),
                            @"(?:[0-9]+_)?([0-9]+)x([0-9]+)@([0-9]+)(?:_([a-zA-Z0-9 @_\-\.]+))?\.edid");
                        if (match.Success)
                        {
                            string content = null;
                            try
                            {
                                content = File.ReadAllText(file);
                            }
                            catch (Exception)
                            {
                            }

                            Edid edid = Edid.FromXml(content);
                            if (edid != null)
                            {
                                int width = int.Parse(match.Groups[1].ToString());
                                int height = int.Parse(match.Groups[2].ToString());
                                int Hz = int.Parse(match.Groups[3].ToString());
                                string matchName = "";
                                if (match.Groups.Count > 4)
                                {
                                    matchName = match.Groups[4].ToString();
                                }

                                DisplayConfigData config = new DisplayConfigData(width, height, Hz, false, matchName);
                                config.EdidString = edid.ToHex();
                                yield return config;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Always returns eight flags: flag i is true when display i from Driver.GetAllDisplays is
        /// connected. Displays past the eighth are ignored, and slots with no display stay false.
        /// </summary>
        public bool[] GetDisplayArrangementInGpu()
        {
            Display[] displays = Driver.GetAllDisplays();
            int arrLength = displays.Length;
            if (arrLength > 8)
                arrLength = 8;
            bool[] temp = new bool[8];
            for (int i = 0; i <= arrLength - 1; i++)
            {
                if (displays[i].IsConnected)
                {
                    temp[i] = true;
                }
                else
                {
                    temp[i] = false;
                }
            }

            return temp;
        }
        /// <summary>
        /// Set only by GetDisplayInfos. Because that method is an iterator, the property is filled
        /// only once enumeration starts.
        /// </summary>
        public DisplayGroup[] Arrangements { get; private set; }

        /// <summary>
        /// Displays from all GPUs are grouped by GPU bus id and display location, then ordered by
        /// bus id and location. Each group yields one DisplayData with a running Index that starts
        /// at 1. At most 4 are yielded with one GPU, or 8 with several.
        /// </summary>
        public IEnumerable<DisplayData> GetDisplayInfos(bool includeCurrentAndOffline = true)
        {
            var gpus = Driver.GetPhysicalGpus()
                .Select(g => new { Gpu = g, Displays = g.GetDisplays().ToArray() })
                .ToArray();
            var multipleGpus = Driver.GetPhysicalGpus().Length > 1;

            var busIdDisplayLocationMap = new List<Tuple<int, Display>>();

            foreach (var gpu in gpus)
            {
                var busId = gpu.Gpu.GetBusId();

                busIdDisplayLocationMap.AddRange(gpu.Displays.Select(display => Tuple.Create(busId, display)));
            }


            // Displays with a negative location are left out entirely.
            var displayList = busIdDisplayLocationMap.Where(d => d.Item2.GetLocation() >= 0)
                .GroupBy(d => new { Gpu = d.Item1, Location = d.Item2.GetLocation() })
                .OrderBy(k => k.Key.Gpu)
                .ThenBy(k => k.Key.Location)
                .ToList();

            Arrangements = Driver.GetArrangement();

            // With a single GPU whose combined name is exactly this model and more than four
            // location groups, the fourth group (index 3) is removed before numbering.
            if (!multipleGpus && GetGpuName().Equals("Quadro RTX 6000") && displayList.Count > 4)
            {
                displayList.RemoveAt(3);
            }


            int remainingDisplays = multipleGpus ? 8 : 4;
            var index = 0;
            foreach (var busDisplays in displayList)
            {
                // A group can hold several displays at one location; the connected one is
                // preferred, otherwise the first in the group is used.
                var display = busDisplays.FirstOrDefault(l => l.Item2.IsConnected)?.Item2 ?? busDisplays.First().Item2;

                var info = new DisplayData
                {
                    IsInUse = display.IsInUse,
                    Index = ++index,
                    DisplayId = display.DisplayId,
                    PhysicallyConnected = display.IsConnected,
                };


                // A negative result means the query failed. In that case an EDID counts as present
                // when the live EDID differs from the one read directly, or when the live EDID is
                // flagged IsCoo.
                int forcedEdid = display.IsForcedEdid();
                if (forcedEdid < 0) // IsForceEdid() failed
                {
                    Edid edid = display.GetEdid();
                    Edid edidDirect = display.GetEdidDirect();
                    info.EdidPresent = false;
                    if (edid != null)
                    {
                        if (edidDirect != null && !edid.Equals(edidDirect))
                        {
                            info.EdidPresent = true;
                        }
                        else if (edid.IsCoo)
                        {
                            info.EdidPresent = true;
                        }
                    }
                }
                else
                {
                    info.EdidPresent = forcedEdid == 1;
                }

                var resConfigs = new List<DisplayConfigData>();
                // Driver modes are listed only for a display that is connected or still reports an
                // EDID; otherwise resConfigs stays empty apart from the entries inserted below.
                if (display.IsConnected || display.GetEdid() != null)
                {
                    var dispModes = Driver.GetDisplayModes(display);
                    resConfigs.AddRange(dispModes.Select(dm => new DisplayConfigData(dm.Width, dm.Height, dm.RefreshRate1k / 1000.0)));
                }


                var edidConfigs = new List<DisplayConfigData>();
                // The EDID folders are read again for every display yielded.
                edidConfigs.AddRange(GetFixEdidConfigs());

                if (display.IsInUse && Arrangements != null)
                {
                    foreach (var arrangement in Arrangements)
                    {
                        var config = arrangement.Displays.FirstOrDefault(d => d.Display.Equals(display));
                        if (config != null)
                        {
                            // Unlike GetEdids, the rate here is divided by 1000.0 directly, so
                            // 59940 gives 59.94. The final true is passed only for this
                            // current-mode entry.
                            info.CurrentConfigData = new DisplayConfigData(config.Width, config.Height, arrangement.RefreshRate1K / 1000.0, true);
                            break;
                        }
                    }
                }

                if (includeCurrentAndOffline)
                {
                    // A default entry goes first. Inserting the current mode at 0 afterwards puts
                    // it ahead of that default, so the order becomes current, default, then driver
                    // modes.
                    resConfigs.Insert(0, new DisplayConfigData());
                    if (info.CurrentConfigData != null)
                    {
                        if (info.EdidPresent)
                        {
                            // With an EDID present, the current mode carries the live EDID as hex
                            // and leads the EDID list instead of the resolution list.
                            info.CurrentConfigData.EdidString = display.GetEdid().ToHex();
                            edidConfigs.Insert(0, info.CurrentConfigData);
                        }
                        else
                        {
                            resConfigs.Insert(0, info.CurrentConfigData);
                        }
                    }
                }

                info.ResConfigs = resConfigs.ToArray();
                info.EdidConfigs = edidConfigs.ToArray();

                yield return info;

                // Counted after the yield, so the cap is checked only once the consumer asks for
                // the next item.
                remainingDisplays--;
                if (remainingDisplays <= 0)
                {
                    break;
                }
            }
        }

        public string GetDriverVersion()
        {
            // The driver value is divided by 100 and formatted without trailing zeros, so 47114
            // gives "471.14" and 47110 gives "471.1".
            return string.Format(CultureInfo.InvariantCulture, "{0:0.##}", Driver.GetDriverVersion() / 100.0);
        }

        /// <summary>
        /// Returns "" with no GPU, the first GPU's name with one, and a prefix such as "2x " plus
        /// the first GPU's name with several. GetDisplayInfos compares this exact string.
        /// </summary>
        public string GetGpuName()
        {
            Gpu[] gpus = Driver.GetPhysicalGpus();
            if (gpus.Length == 0)
            {
                return string.Empty;
            }

            string name;
            if (gpus.Length == 1)
            {
                name = gpus.First().GetName();
            }
            else
            {
                name = gpus.Length + "x " + gpus.First().GetName();
            }

            return name;
        }
    }
}
