/*
 * Tests for PatternGenerator, which renders a Bitmap of a given size for each PatternKind. Some
 * kinds draw three lines of machine info in a footer band, and GenerateForScreens composes one
 * pattern per screen into a single bitmap. Whether and where the info is drawn is checked by
 * comparing pixels against a plain rendering.
 */
using System;
using System.Drawing;
using System.Linq;
using Sellaza.Testpattern;
using Xunit;

namespace PBMenu.Tests
{
    public class PatternGeneratorTests
    {
        /// <summary>
        /// Exactly three lines, the count Generate expects for kinds that draw a footer.
        /// </summary>
        private static readonly string[] AuxInfo = { "PC-1", "ID: 1", "10.0.0.1" };

        public static TheoryData<PatternKind> Kinds()
        {
            var data = new TheoryData<PatternKind>();
            // Every defined PatternKind becomes one theory case, so a kind added to the enum is
            // covered without touching the test.
            foreach (PatternKind kind in Enum.GetValues(typeof(PatternKind))) data.Add(kind);
            return data;
        }

        [Theory]
        [MemberData(nameof(Kinds))]
        public void KindsWithAFooterDrawTheInfoInIt(PatternKind kind)
        {
            var generator = new PatternGenerator(320, 192);
            using (var plain = generator.Generate(kind))
            using (var withInfo = generator.Generate(kind, AuxInfo))
            {
                // The footer band: rows 41/48 to 47/48 of the height.
                var footer = Enumerable.Range(0, 320).SelectMany(x => Enumerable.Range(164, 24), (x, y) => (x, y));
                // For a height of 192, row 164 is 192 * 41 / 48, and the 24 rows end at 188, which
                // is 192 * 47 / 48.
                var differs = footer.Any(p => plain.GetPixel(p.x, p.y) != withInfo.GetPixel(p.x, p.y));
                // Only the kinds from ColorBars through PixelRasterMid in enum order draw into the
                // footer.
                Assert.Equal(kind >= PatternKind.ColorBars && kind <= PatternKind.PixelRasterMid, differs);
            }
        }

        [Fact]
        public void FooterInfoOfAnotherLengthIsRefused()
        {
            var generator = new PatternGenerator(640, 360);
            Assert.Throws<ArgumentException>(() => generator.Generate(PatternKind.Geometry, new[] { "PC-1", "ID: 1" }));
            // Kinds without a footer ignore the aux info.
            using (generator.Generate(PatternKind.Black, new[] { "PC-1" })) { }
        }

        [Fact]
        public void AnUnknownKindIsRefused()
        {
            // Casting 99 gives a PatternKind value outside the defined ones.
            Assert.Throws<ArgumentException>(() => new PatternGenerator(64, 36).Generate((PatternKind)99));
        }

        [Fact]
        public void CompositePlacesEachScreenRelativeToTheMinimumCorner()
        {
            // The minimum corner is (-100, -20), so the composite spans 220 by 80 and the right
            // screen at (0, 0) lands at (100, 20).
            var left = (0, new Rectangle(-100, -20, 100, 60));
            var right = (1, new Rectangle(0, 0, 120, 60));
            using (var composite = PatternGenerator.GenerateForScreens(new[] { left, right }, PatternKind.ColorBars, "PC-1", "10.0.0.1"))
            {
                Assert.Equal(new Size(220, 80), composite.Size);
                // Each screen's pattern uses its index after "ID: " as the second info line.
                AssertPlaced(composite, left.Item2, new[] { "PC-1", "ID: 0", "10.0.0.1" }, 0, 0);
                AssertPlaced(composite, right.Item2, new[] { "PC-1", "ID: 1", "10.0.0.1" }, 100, 20);
                // Outside both screens the composite stays black.
                Assert.Equal(Color.Black.ToArgb(), composite.GetPixel(150, 5).ToArgb());
            }
        }

        private static void AssertPlaced(Bitmap composite, Rectangle screen, string[] aux, int offsetX, int offsetY)
        {
            // Expected pixels come from rendering the screen alone at its own size with the same
            // kind and info.
            using (var expected = new PatternGenerator(screen.Width, screen.Height).Generate(PatternKind.ColorBars, aux))
            {
                for (var x = 0; x < screen.Width; x++)
                for (var y = 0; y < screen.Height; y++)
                    Assert.Equal(expected.GetPixel(x, y).ToArgb(), composite.GetPixel(x + offsetX, y + offsetY).ToArgb());
            }
        }

        [Fact]
        public void PrimeFactorsAscendWithRepeats()
        {
            // 1080 = 2·2·2·3·3·3·5, listed in ascending order with repeats. 1 and negative numbers
            // give no factors.
            Assert.Equal(new[] { 2, 2, 2, 3, 3, 3, 5 }, PatternGenerator.primeFactors(1080).ToArray());
            Assert.Empty(PatternGenerator.primeFactors(1));
            Assert.Empty(PatternGenerator.primeFactors(-4));
        }
    }
}
