/*
 * Tests for PbAuto.CloneCMesh, which copies a mesh file and can record metadata under a pair of
 * DMX ids. GetResourceMetaDataAreValidByDmxId checks for that metadata, and GetLastError returns
 * the outcome code of the last call.
 */
using System.IO;
using Sellaza.Interop.PandorasAutomation;
using Xunit;

namespace PBMenu.Tests
{
    public class PbAutoTests
    {
        [Fact]
        public void CloneCopiesTheMeshAndRecordsItsDmxIds()
        {
            using (var dir = new TempDir())
            {
                var source = dir.File("source.mesh", "v 0 0 0");
                var target = Path.Combine(dir.Path, "clone.mesh");

                // With the fourth argument true, metadata is recorded under the pair 7 and 42, and
                // only under that exact pair.
                Assert.True(PbAuto.CloneCMesh(source, target, true, 7, 42));
                Assert.Equal("v 0 0 0", File.ReadAllText(target));
                Assert.Equal(ErrorCodes.NoError, PbAuto.GetLastError());
                Assert.True(PbAuto.GetResourceMetaDataAreValidByDmxId(7, 42));
                Assert.False(PbAuto.GetResourceMetaDataAreValidByDmxId(7, 43));

                Assert.True(PbAuto.CloneCMesh(source, Path.Combine(dir.Path, "plain.mesh"), false, 8, 1));
                // With the flag false the copy still succeeds, but no metadata is recorded for its
                // pair.
                Assert.False(PbAuto.GetResourceMetaDataAreValidByDmxId(8, 1));
            }
        }

        [Fact]
        public void CloneOfAMissingSourceFailsWithAnErrorCode()
        {
            using (var dir = new TempDir())
            {
                // A missing source returns false and leaves neither a target file nor metadata.
                Assert.False(PbAuto.CloneCMesh(Path.Combine(dir.Path, "missing.mesh"), Path.Combine(dir.Path, "t.mesh"), true, 9, 9));
                Assert.Equal(ErrorCodes.SourceMeshNotFound, PbAuto.GetLastError());
                Assert.False(PbAuto.GetResourceMetaDataAreValidByDmxId(9, 9));
                Assert.False(File.Exists(Path.Combine(dir.Path, "t.mesh")));
            }
        }
    }
}
