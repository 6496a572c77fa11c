using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        /// An executable shell script; running it appends its name to the marker file.
        /// </summary>
        /// <summary>
        /// The fields of a shortcut the Windows Script Host stand-in saved.
        /// </summary>
        public static Dictionary<string, string> Shortcut(string path)
        {
            Assert.True(File.Exists(path), path);
            return File.ReadAllLines(path).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
        }

        public static string Script(string path, string marker, int exitCode = 0)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, $"#!/bin/sh\necho \"$0 $*\" >> '{marker}'\nexit {exitCode}\n");
            System.Diagnostics.Process.Start("chmod", $"+x \"{path}\"").WaitForExit();
            return path;
        }
    }
}
