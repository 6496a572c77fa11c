using System;
using System.Drawing.Imaging;
using System.IO;
using Sellaza.Interop.PandorasAutomation;
using Sellaza.Testpattern;

namespace Examples
{
    /// <summary>
    /// mesh SOURCE TARGET FOLDERID DMXID: clones a mesh through PbAuto and reads the result back.
    /// pattern KIND WIDTH HEIGHT FILE.png: writes a test pattern to a PNG file.
    /// remote DATADIR: runs PB Menu's services without windows until Enter is pressed.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 5 && args[0] == "mesh")
            {
                int folderId = int.Parse(args[3]), dmxId = int.Parse(args[4]);
                var cloned = PbAuto.CloneCMesh(args[1], args[2], true, folderId, dmxId);
                Console.WriteLine($"cloned: {cloned}, last error: {PbAuto.GetLastError()}");
                Console.WriteLine($"metadata valid for {folderId}/{dmxId}: {PbAuto.GetResourceMetaDataAreValidByDmxId(folderId, dmxId)}");
                if (cloned) Console.WriteLine($"{args[2]}: {new FileInfo(args[2]).Length} bytes");
                return cloned ? 0 : 1;
            }

            if (args.Length == 5 && args[0] == "pattern")
            {
                var kind = (PatternKind)Enum.Parse(typeof(PatternKind), args[1], true);
                using (var bitmap = PatternGenerator.Generate(int.Parse(args[2]), int.Parse(args[3]), kind))
                {
                    bitmap.Save(args[4], ImageFormat.Png);
                }
                Console.WriteLine($"{kind} written to {args[4]}");
                return 0;
            }

            if (args.Length == 2 && args[0] == "remote")
            {
                using (var startup = new PB_Menu.PbMenuStartup(args[1], args[1]))
                {
                    startup.Start();
                    Console.WriteLine("Remote control on UDP 49999, health listener on UDP 8992; Enter stops.");
                    Console.ReadLine();
                }
                return 0;
            }

            Console.Error.WriteLine("usage: Examples.exe mesh SOURCE TARGET FOLDERID DMXID | pattern KIND WIDTH HEIGHT FILE.png | remote DATADIR");
            return 2;
        }
    }
}
