using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PB_Menu.Util.Models;
using Sellaza.Core.Models;
using Xunit;

namespace PBMenu.Tests
{
    /// <summary>
    /// Makes the files of a fake installation: executables with a product name in their version
    /// resource (compiled with the C# compiler), and plain scripts that record that they ran.
    /// </summary>
    public static class FakeInstall
    {
        public static string Exe(string path, string product, bool x64 = false)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var options = new CompilerParameters { OutputAssembly = path, GenerateExecutable = true, CompilerOptions = x64 ? "/platform:x64" : "" };
            var source = $"[assembly: System.Reflection.AssemblyProduct(\"{product}\")] class P {{ static void Main() {{ }} }}";
            var result = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(options, source);
            if (result.Errors.HasErrors) throw new IOException(result.Errors[0].ToString());
            return path;
        }

        /// <summary>
        /// The fields of a shortcut the Windows Script Host stand-in saved.
        /// </summary>
        public static Dictionary<string, string> Shortcut(string path)
        {
            Assert.True(File.Exists(path), path);
            return File.ReadAllLines(path).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
        }

        /// <summary>
        /// An executable shell script; running it appends "$0 $*" to the marker file, then, with
        /// stayAs, runs that program in its place for 30 s.
        /// </summary>
        public static string Script(string path, string marker, int exitCode = 0, string stayAs = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var stay = stayAs == null ? "" : $"exec '{stayAs}' 30\n";
            File.WriteAllText(path, $"#!/bin/sh\necho \"$0 $*\" >> '{marker}'\n{stay}exit {exitCode}\n");
            System.Diagnostics.Process.Start("chmod", $"+x \"{path}\"").WaitForExit();
            return path;
        }

        /// <summary>
        /// Pandoras Box "PB 9" with its client and Widget Designer "WD 6" under root, their exes
        /// scripts writing to marker; returns the Widget Designer to select.
        /// </summary>
        public static WidgetInfo ScriptInstalls(string root, string marker)
        {
            Script(Path.Combine(root, "PB 9", "PandorasBox.exe"), marker);
            Script(Path.Combine(root, "PB 9", "PandorasBoxClient.exe"), marker);
            var wd = Script(Path.Combine(root, "WD 6", "PB_Widget_Designer.exe"), marker);
            return new WidgetInfo("WD 6", Path.GetDirectoryName(wd), wd, WdVersion.V6);
        }

        /// <summary>
        /// The test run's signing root, beside the trust store that is told to trust it: one for
        /// the run, as the runtime reads that store only once.
        /// </summary>
        private static readonly Lazy<string> SigningRoot = new Lazy<string>(() =>
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "pbmenu-test-root");
            Directory.CreateDirectory(folder);
            Run(folder, "makecert", "-r -n \"CN=PB Menu Test Root\" -sv root.pvk root.cer");
            Run(folder, "certmgr", "-add -c Trust root.cer");
            return folder;
        });

        private static void Run(string folder, string tool, string arguments)
        {
            var start = new System.Diagnostics.ProcessStartInfo(tool, arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// A small executable at path signed with Mono's tools by a certificate with the given
        /// subject, issued by the run's trusted root.
        /// </summary>
        public static string SignedExe(string path, string subject)
        {
            Exe(path, "Setup");
            var folder = Path.GetDirectoryName(path);
            var root = Path.Combine(SigningRoot.Value, "root");
            Run(folder, "makecert", $"-n \"{subject}\" -iv \"{root}.pvk\" -ic \"{root}.cer\" -sv signer.pvk -eku 1.3.6.1.5.5.7.3.3 signer.cer");
            Run(folder, "cert2spc", "signer.cer signer.spc");
            Run(folder, "signcode", $"-spc signer.spc -v signer.pvk \"{path}\"");
            return path;
        }

        /// <summary>
        /// A copy of sleep at path, so that it runs under that file's name.
        /// </summary>
        public static string CopyOfSleep(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy("/bin/sleep", path);
            System.Diagnostics.Process.Start("chmod", $"+x \"{path}\"").WaitForExit();
            return path;
        }
    }
}
