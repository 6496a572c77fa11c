// Stand-in for the Windows Script Host COM object (IWshRuntimeLibrary.WshShell). Compiled into
// PB_Menu.Util, beside the project's IWshShortcut. A shortcut is saved as a small text file of
// "Name=value" lines; creating a shortcut over an existing file reads that file back.
// It also does the Windows shell's part: the saved file is an executable script that runs the
// target with its arguments in its working directory as its own child and stays until the target
// ends (so the target runs under its own name for every process), and dir/name links to
// dir/name.lnk, so starting dir/name runs the target while the shortcut exists and fails once it
// is deleted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        public WshShortcut(string fullName)
        {
            FullName = fullName;
            if (!File.Exists(fullName)) return;
            var values = File.ReadAllLines(fullName).Select(l => l.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
            TargetPath = values.TryGetValue(nameof(TargetPath), out var target) ? target : "";
            Arguments = values.TryGetValue(nameof(Arguments), out var arguments) ? arguments : "";
            WorkingDirectory = values.TryGetValue(nameof(WorkingDirectory), out var directory) ? directory : "";
            Description = values.TryGetValue(nameof(Description), out var description) ? description : "";
            WindowStyle = values.TryGetValue(nameof(WindowStyle), out var style) && int.TryParse(style, out var s) ? s : 1;
        }

        public string FullName { get; }
        public string Description { get; set; } = "";
        public string WorkingDirectory { get; set; } = "";
        public int WindowStyle { get; set; } = 1;
        public string TargetPath { get; set; } = "";
        public string Arguments { get; set; } = "";

        public void Save()
        {
            File.WriteAllLines(FullName, new List<string>
            {
                "#!/bin/sh",
                "v() { sed -n \"s/^$1=//p\" \"$0\"; }",
                "cd \"$(v WorkingDirectory)\" 2>/dev/null; eval \"\\\"\\$(v TargetPath)\\\" $(v Arguments)\"; exit $?",
                nameof(TargetPath) + "=" + TargetPath,
                nameof(Arguments) + "=" + Arguments,
                nameof(WorkingDirectory) + "=" + WorkingDirectory,
                nameof(Description) + "=" + Description,
                nameof(WindowStyle) + "=" + WindowStyle
            });
            chmod(FullName, Convert.ToUInt32("755", 8));
            symlink(Path.GetFileName(FullName), Path.ChangeExtension(FullName, null));
        }

        [DllImport("libc")]
        private static extern int chmod(string path, uint mode);

        [DllImport("libc")]
        private static extern int symlink(string target, string linkPath);
    }
}
