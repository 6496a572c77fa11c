/*
 * Renders full-screen display test patterns (black, calibration logo, color bars, color gradients,
 * grayscale, geometry, phase, pixel rasters, desktop logo) into GDI+ bitmaps at a given pixel
 * size. The constructor works out the layout rectangles once from the width and height. Each
 * public Generate method creates a bitmap, clears it and then calls draw helpers in a fixed order,
 * so later steps paint over earlier ones. Grid-based patterns get their cell size from getBoxSize,
 * which builds it from the prime factors shared by width and height. GenerateForScreens builds one
 * bitmap spanning several screens by rendering a separate instance at each screen's own size, and
 * the caller owns every returned Bitmap.
 */
namespace Sellaza.Testpattern
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Linq;
    using System.Windows.Forms;

    public class PatternGenerator
    {
        /// <summary>
        /// drawGrayscale draws these levels left to right as eight columns of width m_Width / 8, so
        /// the entry count has to stay eight to fill the row.
        /// </summary>
        private readonly int[] grayScaleColors = { 0x00, 0x24, 0x49, 0x6D, 0x92, 0xB6, 0xDB, 0xFF };
        /// <summary>
        /// Kept in the same order as colorBarColors: the brushes fill the solid bars (the lower
        /// half uses them reversed), and the colors are the gradient endpoints.
        /// </summary>
        private static readonly Brush[] colorBarBrushes = { Brushes.White, Brushes.Yellow, Brushes.Cyan, Brushes.Lime, Brushes.Magenta, Brushes.Red, Brushes.Blue, Brushes.Black };
        private static readonly Color[] colorBarColors = { Color.White, Color.Yellow, Color.Cyan, Color.Lime, Color.Magenta, Color.Red, Color.Blue, Color.Black };
        /// <summary>
        /// drawPhase picks a tile with (p + 6q) % 12, so the twelve entries give each
        /// sixth-by-quarter region of the screen its own tile.
        /// </summary>
        private static readonly Bitmap[] phasePatterns = { PatternResources.Classic1, PatternResources.Classic2, PatternResources.Classic3, PatternResources.Classic4, PatternResources.Classic5, PatternResources.Classic6, PatternResources.Classic7, PatternResources.Classic8, PatternResources.Classic9, PatternResources.Classic10, PatternResources.Classic11, PatternResources.Classic12 };

        private Rectangle boxTwoBottomRect;
        private Rectangle boxTwoTopRect;
        /// <summary>
        /// The centerNN squares are concentric around the screen center, with sizes taken from the
        /// shorter screen side in the constructor.
        /// </summary>
        private readonly Rectangle center100Rect;
        private readonly Rectangle center25Rect;
        private readonly Rectangle center33Rect;
        private Rectangle center50Rect;
        private readonly Rectangle center66Rect;
        private Rectangle center75Rect;
        private readonly Rectangle cornerBLRect;
        private readonly Rectangle cornerBRRect;
        private readonly Rectangle cornerTLRect;
        private readonly Rectangle cornerTRRect;
        private readonly Rectangle fullRect;
        private readonly int m_Height;
        private readonly int m_Width;
        private readonly Rectangle sixthBottomRect;
        private readonly Rectangle sixthBottomLeftRect;
        private readonly Rectangle sixthBottomRightRect;
        private readonly Rectangle sixthTopRect;
        private Rectangle symbolBottomTwoSixRect;
        private Rectangle symbolTopRect;
        private Rectangle symbolTopSixRect;
        private Rectangle symbolCenterSixRect;
        private Rectangle symbolTopTwoSixRect;
        private Rectangle textRect;

        /// <summary>
        /// Sizes the patterns to the primary monitor's resolution.
        /// </summary>
        public PatternGenerator()
            : this(SystemInformation.PrimaryMonitorSize.Width, SystemInformation.PrimaryMonitorSize.Height)
        {
        }

        public PatternGenerator(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            // dim is the shorter side, so every center square fits in both directions. For
            // 1920x1080: dim 1080, center50 270, center100 540, center33 360, center66 720,
            // center75 810.
            var dim = Math.Min(m_Width, m_Height);
            var center50 = dim / 4;
            var center100 = dim / 2;
            var center33 = dim / 3;
            var center66 = dim / 3 * 2;
            var center75 = center100 + center50;
            // Corner circles scale with the width alone, e.g. 1920 gives squares 480 pixels wide.
            var cornerSize = width / 4;

            // DrawRectangle covers width + 1 pixels, so the -1 keeps the outline's right and
            // bottom edges on the last pixel row and column.
            fullRect = new Rectangle(0, 0, width - 1, height - 1);
            textRect = new Rectangle(width / 4, height / 8 * 6, width / 2, height / 8);
            // Heights are measured in 48ths, with the division done first: for 1080, 1080 / 48 =
            // 22, so the top band starts at y 22 and is 132 high, and the bottom bands start at y
            // 902.
            sixthTopRect = new Rectangle(m_Width / 2 - center100 / 2, m_Height / 48, center100, m_Height / 48 * 6);
            sixthBottomRect = new Rectangle(m_Width / 2 - center100 / 2, m_Height / 48 * 41, center100, m_Height / 48 * 6);
            // The 3% side margin is rounded by Convert.ToInt32, e.g. 1920 * 0.03 = 57.6 becomes
            // 58, and the right band mirrors it from the right edge.
            sixthBottomLeftRect = new Rectangle(Convert.ToInt32(m_Width * 0.03), m_Height / 48 * 41, center33, m_Height / 48 * 6);
            sixthBottomRightRect = new Rectangle(Convert.ToInt32(m_Width - center33 - m_Width * 0.03), m_Height / 48 * 41, center33, m_Height / 48 * 6);


            symbolTopRect = new Rectangle(m_Width / 2 - center100 / 2, center50 / 2, center100, center50);
            symbolTopSixRect = new Rectangle(m_Width / 2 - center50 / 2, m_Height / 8, center50-1, center50-1);
            symbolCenterSixRect = new Rectangle(m_Width / 2 - center33 / 2, m_Height / 3 - center33 / 4, center33-1, center33 - 1);
            symbolTopTwoSixRect = new Rectangle(m_Width / 2 - center33 / 2, m_Height / 6, center33, m_Height / 3);
            symbolBottomTwoSixRect = new Rectangle(m_Width / 2 - center100 / 2, m_Height / 2, center100, m_Height / 3);

            // Each square is one pixel smaller than its span so that ellipses drawn into it stay
            // inside. For 1080: center100Rect is 1079, center50Rect 539 and center25Rect 269
            // pixels wide.
            center100Rect = new Rectangle(m_Width / 2 - dim / 2, m_Height / 2 - dim / 2, dim - 1, dim - 1);
            center75Rect = new Rectangle(m_Width / 2 - center75 / 2, m_Height / 2 - center75 / 2, center75 - 1, center75 - 1);
            center66Rect = new Rectangle(m_Width / 2 - center66 / 2, m_Height / 2 - center66 / 2, center66 - 1, center66 - 1);
            center50Rect = new Rectangle(m_Width / 2 - center100 / 2, m_Height / 2 - center100 / 2, center100 - 1, center100 - 1);
            center33Rect = new Rectangle(m_Width / 2 - center33 / 2, m_Height / 2 - center33 / 2, center33 - 1, center33 - 1);
            center25Rect = new Rectangle(m_Width / 2 - center50 / 2, m_Height / 2 - center50 / 2, center50 - 1, center50 - 1);

            cornerTLRect = new Rectangle(0, 0, cornerSize - 1, cornerSize - 1);
            cornerTRRect = new Rectangle(width - cornerSize, 0, cornerSize - 1, cornerSize - 1);
            cornerBLRect = new Rectangle(0, height - cornerSize, cornerSize - 1, cornerSize - 1);
            cornerBRRect = new Rectangle(width - cornerSize, height - cornerSize, cornerSize - 1, cornerSize - 1);

            // getBoxSize reads m_Width and m_Height, so this call has to come after they are
            // assigned.
            var boxSize = getBoxSize(0);
            boxTwoTopRect = new Rectangle(m_Width / 2 - center100 / 2, 0, center100, boxSize * 2);
            boxTwoBottomRect = new Rectangle(m_Width / 2 - center100 / 2, m_Height - boxSize * 2, center100, boxSize * 2);
        }

        public static Bitmap GenerateForScreens(IEnumerable<(int, System.Drawing.Rectangle)> screens, PatternKind kind, string name, string ipAddress)
        {
            // The composite covers the bounding box of all screens. For screens
            // (-1920,0,1920,1080) and (0,0,2560,1440): minX -1920, maxX 2560, so 4480x1440. An
            // empty sequence makes Max throw InvalidOperationException.
            int maxX = screens.Max(r => r.Item2.Right);
            int maxY = screens.Max(r => r.Item2.Bottom);
            int minX = screens.Min(r => r.Item2.Left);
            int minY = screens.Min(r => r.Item2.Top);

            int width = maxX - minX;
            int height = maxY - minY;

            Bitmap image = new Bitmap(width, height);

            using Graphics g = Graphics.FromImage(image);
            // Areas that no screen covers stay black.
            g.Clear(Color.Black);

            foreach (var screen in screens)
            {
                // Always three entries, which drawAuxInfo requires. A negative screen ID leaves
                // the middle slot as an empty string.
                string[] auxInfo = { name, screen.Item1 > -1 ? string.Format("ID: {0}", screen.Item1) : string.Empty, ipAddress };
                PatternGenerator testpatternGenerator = new PatternGenerator(screen.Item2.Width, screen.Item2.Height);
                Bitmap testpattern = testpatternGenerator.Generate(kind, auxInfo);
                // Subtracting the minimum corner turns desktop coordinates, which may be negative,
                // into bitmap coordinates. In the example above the second screen lands at 1920,0.
                // Each pattern is already at its screen's size, so it is drawn unscaled.
                g.DrawImageUnscaled(testpattern, screen.Item2.X - minX, screen.Item2.Y - minY, screen.Item2.Width, screen.Item2.Height);
                // Each per-screen bitmap is disposed before the next one is made, then a full
                // collection is forced.
                testpattern.Dispose();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }

            return image;
        }

        /// <summary>
        /// Trial division that yields prime factors lazily, in ascending order and with repeats:
        /// 1080 gives 2,2,2,3,3,3,5. Numbers below 2 yield nothing.
        /// </summary>
        public static IEnumerable<int> primeFactors(int number)
        {
            int div = 2;

            for (; div <= number; div++)
            {
                // Each divisor is divided out completely before div moves on, so a composite div
                // can never divide what is left and only primes are yielded.
                while (number % div == 0)
                {
                    yield return div;
                    number /= div;
                }
            }
        }

        /// <summary>
        /// Passes no auxInfo, so footers show only the resolution line.
        /// </summary>
        public static Bitmap Generate(int width, int height, PatternKind kind)
        {
            var p = new PatternGenerator(width, height);
            return p.Generate(kind, null);
        }

        public Bitmap Generate(PatternKind kind, string[] auxInfo = null)
        {
            // Forces a full collection before every render.
            GC.WaitForPendingFinalizers();
            GC.Collect();
            switch (kind)
            {
                case PatternKind.Black:
                    return GenerateBlack();
                case PatternKind.Calibrate:
                    return GenerateCalibrate();
                case PatternKind.ColorBars:
                    return GenerateColorBars(auxInfo);
                case PatternKind.ColorGradients:
                    return GenerateColorGradients(auxInfo);
                case PatternKind.Geometry:
                    return GenerateGeometry(auxInfo);
                case PatternKind.Grayscale:
                    return GenerateGrayscale(auxInfo);
                case PatternKind.Phase:
                    return GeneratePhase(auxInfo);
                case PatternKind.PixelRasterFine:
                    return GeneratePixelRasterFine(auxInfo);
                case PatternKind.PixelRasterHigh:
                    return GeneratePixelRasterHigh(auxInfo);
                case PatternKind.PixelRasterLow:
                    return GeneratePixelRasterLow(auxInfo);
                case PatternKind.PixelRasterMid:
                    return GeneratePixelRasterMid(auxInfo);
                case PatternKind.DesktopLogo:
                    return GenerateDesktopLogo();
                // Any PatternKind value not listed above ends here with ArgumentException.
                default:
                    throw new ArgumentException("Invalid Pattern Kind");
            }
        }

        public Bitmap GenerateBlack()
        {
            var b = new Bitmap(m_Width, m_Height);
            using var g = Graphics.FromImage(b);
            drawBackground(g, Color.Black);
            return b;
        }

        public Bitmap GenerateCalibrate()
        {
            var b = new Bitmap(m_Width, m_Height);
            using var g = Graphics.FromImage(b);
            drawBackground(g, Color.White);
            // The logo is fitted, keeping its aspect, into the square a quarter of the shorter
            // side wide.
            drawBitmap(g, center25Rect, LogoResources.Pandoras_Box_Logo_RGB_positiv_solid);
            return b;
        }

        public Bitmap GenerateColorBars(string[] auxInfo = null)
        {
            var b = new Bitmap(m_Width, m_Height);
            using var g = Graphics.FromImage(b);
            drawBackground(g, Color.Black);
            drawColorBars(g);
            drawHeaderTextShadow(g, sixthTopRect, "Color Bars", Brushes.White, Brushes.Black);
            drawBitmap(g, symbolCenterSixRect, LogoResources.infinity_white);
            // This offset moves the middle aux line down by an eighth of center33Rect.Y, e.g. 360
            // / 8 = 45 pixels at 1080.
            drawFooterTextShadow(g, sixthBottomRect, Brushes.White, Brushes.Black, auxInfo, new Rectangle(0,center33Rect.Y/8,0,0));
            // The outline comes last so it lies on top of the bars.
            drawOutline(g, Pens.White);
            return b;
        }

        public Bitmap GenerateColorGradients(string[] auxInfo = null)
        {
            var b = new Bitmap(m_Width, m_Height);
            using var g = Graphics.FromImage(b);
            drawBackground(g, Color.Black);
            // The grid is drawn before the gradient bands, so its lines stay visible only outside
            // the bands: the top and bottom sixths and any leftover right margin.
            drawGrid(g, Pens.White, getBoxSize(3));
            drawColorGradients(g);
            drawHeaderText(g, sixthTopRect, "Color Gradients", Brushes.White, Brushes.Black);
            drawBitmap(g, symbolCenterSixRect, LogoResources.infinity_white_shadow);
            drawFooterText(g, sixthBottomRect, Brushes.White, Brushes.Black, auxInfo, new Rectangle(0, center33Rect.Y / 8, 0, 0));
            return b;
        }

        public Bitmap GenerateDesktopLogo()
        {
            var b = new Bitmap(m_Width, m_Height);
            using var g = Graphics.FromImage(b);
            drawBackground(g, Color.FromArgb(255, 30, 30, 30));
            drawBitmap(g, center25Rect, LogoResources.infinity);
            drawOutline(g, Pens.White);
            return b;
        }

        public Bitmap GenerateGeometry(string[] auxInfo = null)
        {
            var b = new Bitmap(m_Width, m_Height);
            using var g = Graphics.FromImage(b);
            drawBackground(g, Color.Black);
            // Pens.Red is one pixel wide, so drawCenterCross draws each line of the cross twice,
            // side by side.
            drawCenterCross(g, Pens.Red);
            using var pen = new Pen(Color.White, 2);
            drawDiagonalCross(g, pen);
            drawCenterCircles(g, pen);
            drawCornerCircles(g, pen);
            drawBitmap(g, symbolTopSixRect, LogoResources.infinity_blue_shadow);
            // A null background brush skips the box behind the text, so the lines show through.
            drawHeaderText(g, sixthTopRect, "Geometry", Brushes.White, null);
			drawFooterText(g, sixthBottomRect, Brushes.White, null, auxInfo, new Rectangle());
            // Blue and green edges are drawn last so no other element covers them.
            drawColorOutline(g);
            return b;
        }

        public Bitmap GenerateGrayscale(string[] auxInfo = null)
        {
            var b = new Bitmap(m_Width, m_Height);
            using var g = Graphics.FromImage(b);
            drawBackground(g, Color.Black);
            drawGrayscale(g);
            drawBitmap(g, symbolCenterSixRect, LogoResources.infinity_white_shadow);
            drawHeaderTextShadow(g, sixthTopRect, "Grayscale", Brushes.White, Brushes.Black);
            drawFooterTextShadow(g, sixthBottomRect, Brushes.White, Brushes.Black, auxInfo, new Rectangle(0, center33Rect.Y / 8, 0, 0));
            return b;
        }

        public Bitmap GeneratePhase(string[] auxInfo = null)
        {
            var b = new Bitmap(m_Width, m_Height);
            using var g = Graphics.FromImage(b);
            drawBackground(g, Color.Black);
            // The outline is drawn first, so grid lines added later can lie over it.
            drawOutline(g, Pens.White);
            // drawPhase and drawGrid share one box size, so the textured tiles line up with the
            // grid cells.
            var boxSize = getPhaseBoxSize();
            drawPhase(g, boxSize);
            drawGrid(g, Pens.White, boxSize);
            drawBitmap(g, symbolTopSixRect, LogoResources.infinity_white_shadow);
            drawHeaderText(g, sixthTopRect, "Phase", Brushes.White, Brushes.Black);
            drawFooterText(g, sixthBottomRect, Brushes.White, Brushes.Black, auxInfo, new Rectangle());
            return b;
        }

        public Bitmap GeneratePixelRasterFine(string[] auxInfo = null)
        {
            // Higher levels give smaller grid cells: 0 Low, 1 Mid, 2 High, 3 Fine, matching the
            // name table in generatePixelRaster.
            return generatePixelRaster(3, auxInfo);
        }

        public Bitmap GeneratePixelRasterHigh(string[] auxInfo = null)
        {
            return generatePixelRaster(2, auxInfo);
        }

        public Bitmap GeneratePixelRasterLow(string[] auxInfo = null)
        {
            return generatePixelRaster(0, auxInfo);
        }

        public Bitmap GeneratePixelRasterMid(string[] auxInfo = null)
        {
            return generatePixelRaster(1, auxInfo);
        }

        private void drawBackground(Graphics g, Color c)
        {
            g.Clear(c);
        }

        private void drawBitmap(Graphics g, Rectangle r, Bitmap b)
        {
            // The caller's interpolation mode is restored afterwards, so only the logo is drawn
            // bicubic.
            InterpolationMode oldMode = g.InterpolationMode;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(b, logoAspectRect(r, b.Width, b.Height));
            g.InterpolationMode = oldMode;
        }

        private void drawCenterCircles(Graphics g, Pen c)
        {
            g.DrawEllipse(c, center100Rect);
            g.DrawEllipse(c, center66Rect);
            g.DrawEllipse(c, center33Rect);
        }

        private void drawCenterCross(Graphics g, Pen c)
        {
            // A one-pixel pen draws two adjacent lines, e.g. x 959 and 960 at width 1920, so the
            // cross straddles the midpoint of an even size. Wider pens draw a single line.
            if (c.Width == 1)
            {
                g.DrawLine(c, m_Width / 2 - 1, 0, m_Width / 2 - 1, m_Height);
                g.DrawLine(c, m_Width / 2, 0, m_Width / 2, m_Height);
                g.DrawLine(c, 0, m_Height / 2 - 1, m_Width, m_Height / 2 - 1);
                g.DrawLine(c, 0, m_Height / 2, m_Width, m_Height / 2);
            }
            else
            {
                g.DrawLine(c, m_Width / 2, 0, m_Width / 2, m_Height);
                g.DrawLine(c, 0, m_Height / 2, m_Width, m_Height / 2);
            }
        }

        private void drawColorBars(Graphics g)
        {
            var x = 0;
            var height = m_Height / 2;
            // Eight bars of m_Width / 8 each; any remainder from the division stays background at
            // the right. The lower half repeats the bars in reverse order.
            var width = m_Width / 8;

            foreach (var b in colorBarBrushes)
            {
                g.FillRectangle(b, new Rectangle(x, 0, width, height));
                x += width;
            }

            x = 0;
            foreach (var b in colorBarBrushes.Reverse())
            {
                g.FillRectangle(b, new Rectangle(x, height, width, height));
                x += width;
            }

            // Margins are 1/64 of each side. For 1920x1080: bar 240, bWidth 30, bHeight 16, blocks
            // 180x148, starting at y 376 and y 556.
            var bWidth = m_Width / 64;
            var bHeight = m_Height / 64;
            var p3 = m_Height / 3 + bHeight;
            var p4 = (m_Height / 2) + bHeight;
            var bBlockWidth = (m_Width / 8) - (2 * bWidth);
            var bBlockHeight = (m_Height / 6) - (2 * bHeight);

            // A black band from a third of the height, one sixth high plus a row, covers the bars
            // there. Its blocks step from gray 56 down to 0 in steps of 8, left to right.
            g.FillRectangle(Brushes.Black, new Rectangle(0, m_Height / 3, m_Width, (m_Height / 6) + 1));
            for (var i = 0; i < 8; i++)
            {
                var c = (7 - i) * 8;
                using var brush = new SolidBrush(Color.FromArgb(255, c, c, c));
                g.FillRectangle(brush, new Rectangle(width * i + bWidth, p3, bBlockWidth, bBlockHeight));
            }

            // A white band from mid-height covers the bars below. Its blocks go from 199 up to
            // 255, so light steps sit on white.
            g.FillRectangle(Brushes.White, new Rectangle(0, m_Height / 2, m_Width, (m_Height / 6)));
            for (var i = 0; i < 8; i++)
            {
                var c = 255 - ((7 - i) * 8);
                using var brush = new SolidBrush(Color.FromArgb(255, c, c, c));
                g.FillRectangle(brush, new Rectangle(width * i + bWidth, p4, bBlockWidth, bBlockHeight));
            }
        }

        private void drawColorGradients(Graphics g)
        {
            var x = 0;
            var width = m_Width / 8;
            // The upper band runs from white to each bar color starting at one sixth of the
            // height, and the lower band runs from that color to black starting at mid-height.
            // Each band is a third of the height.
            var p2 = m_Height / 6;
            var p3 = m_Height / 2;
            var height = m_Height / 3;
            foreach (var c in colorBarColors)
            {
                // Gradient endpoints lie one pixel outside the filled area, so each rectangle
                // stays within one span of the tiling gradient brush.
                using var top = new LinearGradientBrush(new Point(x, p2 - 1), new Point(x, p2 + height + 1), Color.White, c);
                using var bottom = new LinearGradientBrush(new Point(x, p3 - 1), new Point(x, p3 + height + 1), c, Color.Black);
                // The extra row closes the gap when integer division leaves height / 6 + height /
                // 3 below height / 2, e.g. 180 + 361 = 541 against 542 at height 1085. The lower
                // band paints over the overlap otherwise.
                g.FillRectangle(top, new Rectangle(x, p2, width, height + 1));
                g.FillRectangle(bottom, new Rectangle(x, p3, width, height));
                x += width;
            }
        }

        private void drawCornerCircles(Graphics g, Pen c)
        {
            g.DrawEllipse(c, cornerTLRect);
            g.DrawEllipse(c, cornerTRRect);
            g.DrawEllipse(c, cornerBLRect);
            g.DrawEllipse(c, cornerBRRect);
        }

        private void drawDiagonalCross(Graphics g, Pen c)
        {
            g.DrawLine(c, 0, 0, m_Width - 1, m_Height - 1);
            g.DrawLine(c, 0, m_Height - 1, m_Width - 1, 0);
        }

        private void drawGrayscale(Graphics g)
        {
            // A full-frame white-to-black horizontal gradient is drawn first. The solid steps then
            // cover the middle two thirds, so the gradient shows only in the top and bottom sixths
            // and any right remainder.
            using var gradient = new LinearGradientBrush(new Point(0, 0), new Point(m_Width, 0), Color.White, Color.Black);
            g.FillRectangle(gradient, fullRect);
            var y = m_Height / 6;
            var width = m_Width / 8;
            var height = (m_Height / 3) * 2;
            var x = 0;
            foreach (var gray in grayScaleColors)
            {
                using var brush = new SolidBrush(Color.FromArgb(255, gray, gray, gray));
                g.FillRectangle(brush, new Rectangle(x * width, y, width, height));
                x++;
            }
        }

        /// <summary>
        /// Yields grid cells in column-major order. X and Y are each cell's center as a fraction of
        /// the screen, and reducedRect shrinks each Rect by one so that a DrawRectangle outline
        /// (width + 1 pixels) fits within its cell.
        /// </summary>
        private IEnumerable<GridRect> getGridRects(int boxSize, bool reducedRect = false)
        {
            int s = reducedRect ? 1 : 0;
            int halfBoxSize = boxSize / 2;
            // Columns are centered by starting at half the leftover minus one box. At 1920 with
            // box 135: 1920 % 135 = 30, so x starts at -120 and a 15 pixel partial column shows at
            // each side. Cells may lie partly or fully off screen.
            for (int x = m_Width % boxSize / 2 - boxSize; x < m_Width; x += boxSize)
            {
                // The bound is inclusive, so when the height divides evenly a row starting exactly
                // at m_Height is also yielded.
                for (int y = 0; y <= m_Height; y += boxSize)
                {
                    // Cells past the edges get fractions below 0 or above 1, which drawPhase uses
                    // to exclude them.
                    yield return new GridRect((float)(x + halfBoxSize) / m_Width, (float)(y + halfBoxSize) / m_Height, new Rectangle(x, y, boxSize - s, boxSize - s));
                }
            }
        }

        private void drawGrid(Graphics g, Pen c, int boxSize)
        {
            foreach (var r in getGridRects(boxSize, true))
            {
                g.DrawRectangle(c, r.Rect);
            }
        }

        private void drawOutline(Graphics g, Pen c)
        {
            g.DrawRectangle(c, fullRect);
        }

        private void drawColorOutline(Graphics g)
        {
            // Top and left edges are blue, bottom and right edges green, and both polylines share
            // the two end corners.
            g.DrawLines(Pens.Blue, new Point[3] { new Point(0, m_Height - 1), new Point(0, 0), new Point(m_Width - 1, 0) });
            g.DrawLines(Pens.Green, new Point[3] { new Point(0, m_Height - 1), new Point(m_Width - 1, m_Height - 1), new Point(m_Width - 1, 0) });
        }

        private void drawPhase(Graphics g, int boxSize)
        {
            var pCount = 6;
            var qCount = 4;
            // Only cells whose centers lie within 5-95% horizontally and 10-90% vertically get
            // texture. The row whose center rounds to 0.5 is skipped, which leaves a middle strip
            // untextured.
            foreach (var r in getGridRects(boxSize, false).Where(r => r.X > 0.05 && r.X < 0.95
                                                                      && r.Y > 0.1 && r.Y < 0.9
                                                                      && Math.Round(r.Y, 1) != 0.5))
            {
                // p is the screen sixth and q the quarter of the cell center. For X 0.5 and Y 0.3:
                // p 3, q 1, index 9, so the tenth bitmap.
                var p = (int)Math.Floor(r.X * pCount);
                var q = (int)Math.Floor(r.Y * qCount);
                var bm = phasePatterns[(p + pCount * q) % phasePatterns.Length];

                // The brush repeats the bitmap across the cell instead of stretching it.
                using var brush = new TextureBrush(bm, WrapMode.Tile, new Rectangle(0, 0, bm.Width, bm.Height));
                g.FillRectangle(brush, r.Rect);
            }
        }

        private void drawFooterText(Graphics g, Rectangle r, Brush c,Brush bg = null, string[] auxInfo = null,Rectangle offsetId = default)
        {
            // The resolution line is centered like a header text, e.g. "1920 x 1080 PIXEL".
            drawHeaderText(g, r, string.Format("{0} x {1} PIXEL", m_Width, m_Height), c, bg);

            if (auxInfo != null)
            {
                drawAuxInfo(g, c, bg, auxInfo, offsetId);
            }

        }

        private void drawFooterTextShadow(Graphics g, Rectangle r, Brush c, Brush bg, string[] auxInfo = null, Rectangle offsetId = default)
        {
            drawHeaderTextShadow(g, r, string.Format("{0} x {1} PIXEL", m_Width, m_Height), c, bg);

            if (auxInfo != null)
            {
                drawAuxInfoShadow(g, c, bg, auxInfo, offsetId);
            }

        }

        /// <summary>
        /// Puts auxInfo[0] bottom left, auxInfo[1] in center33Rect shifted by offsetId (each field
        /// added component-wise) and auxInfo[2] bottom right. Any length other than three throws
        /// ArgumentException.
        /// </summary>
        private void drawAuxInfo(Graphics graphics, Brush brush, Brush bg = null, string[] auxInfo = null, Rectangle offsetId = default)
        {
            if (auxInfo.Length == 3)
            {
                this.drawHeaderText(graphics, this.sixthBottomLeftRect, auxInfo[0], brush, bg);
                var offsetRect = new Rectangle(center33Rect.X + offsetId.X, center33Rect.Y + offsetId.Y, center33Rect.Width + offsetId.Width, center33Rect.Height + offsetId.Height);
                this.drawHeaderText(graphics, offsetRect, auxInfo[1], brush, bg);
                this.drawHeaderText(graphics, this.sixthBottomRightRect, auxInfo[2], brush, bg);
            }
            else
            {
                throw new ArgumentException("The parameter 'auxInfo' has an unexpected format");
            }
        }

        /// <summary>
        /// Same layout and length check as drawAuxInfo, but each entry is drawn with
        /// drawHeaderTextShadow.
        /// </summary>
        private void drawAuxInfoShadow(Graphics graphics, Brush brush, Brush bg, string[] auxInfo, Rectangle offsetId = default)
        {
            if (auxInfo.Length == 3)
            {
                this.drawHeaderTextShadow(graphics, this.sixthBottomLeftRect, auxInfo[0], brush, bg);
                var offsetRect = new Rectangle(center33Rect.X + offsetId.X, center33Rect.Y + offsetId.Y, center33Rect.Width + offsetId.Width, center33Rect.Height + offsetId.Height);
                this.drawHeaderTextShadow(graphics, offsetRect, auxInfo[1], brush, bg);

                this.drawHeaderTextShadow(graphics, this.sixthBottomRightRect, auxInfo[2], brush, bg);
            }
            else
            {
                throw new ArgumentException("The parameter 'auxInfo' has an unexpected format");
            }
        }
        

        private void drawHeaderText(Graphics g, Rectangle r, string text, Brush c, Brush bg = null)
        {
            // Font height is 5% of the screen height in pixels, e.g. 54 at 1080, and is used for
            // every text whatever the rectangle size.
            var fontSizeF = (float)(m_Height * .05);
            using var font = new Font(FontFamily.GenericSansSerif, fontSizeF, GraphicsUnit.Pixel);
            using var format = new StringFormat() { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Center };
            if (bg != null)
            {
                // The text is measured with a 20000-pixel layout width so it is not wrapped. The
                // background box is then centered on the same point the text is centered on.
                var textSize = g.MeasureString(text, font, 20000, format);
                var size = new Size((int)Math.Round(textSize.Width), (int)Math.Round(textSize.Height));
                g.FillRectangle(bg, new Rectangle(r.Left + r.Width / 2 - size.Width / 2, r.Top + r.Height / 2 - size.Height / 2, size.Width, size.Height));
            }
            g.DrawString(text, font, c, r.X + (r.Width / 2f), r.Y + (r.Height / 2f), format);
        }

        private void drawHeaderTextShadow(Graphics g, Rectangle r, string text, Brush c, Brush bg)
        {
            var fontSizeF = (float)(m_Height * .05);
            using var font = new Font(FontFamily.GenericSansSerif, fontSizeF, GraphicsUnit.Pixel);
            using var format = new StringFormat() { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Center };
            if (bg != null)
            {
               // The background brush draws a copy offset 2 pixels right and down, and the
               // foreground is drawn over it to form a drop shadow.
               g.DrawString(text, font, bg, (r.X + (r.Width / 2f))+2, (r.Y + (r.Height / 2f))+2, format);
            }
            g.DrawString(text, font, c, r.X + (r.Width / 2f), r.Y + (r.Height / 2f), format);
        }

        private Bitmap generatePixelRaster(int level, string[] auxInfo = null)
        {
            // Indexed by level, so level must be 0 to 3 or the title lookup throws.
            string[] s = {"Low", "Mid", "High", "Fine"};
            try
            {
                var b = new Bitmap(m_Width, m_Height);
                using var g = Graphics.FromImage(b);
                drawBackground(g, Color.Black);
                using var pen = new Pen(Color.White, 2);
                drawDiagonalCross(g, pen);
                drawGrid(g, Pens.White, getBoxSize(level));
                drawCenterCircles(g, pen);
                drawCornerCircles(g, pen);
                drawBitmap(g, symbolTopSixRect, LogoResources.infinity_blue_shadow);
                drawHeaderText(g, sixthTopRect, "PixelRaster"+s[level], Brushes.White,Brushes.Black);
                drawFooterText(g, sixthBottomRect, Brushes.White, Brushes.Black, auxInfo, new Rectangle());
                drawOutline(g, Pens.White);
                return b;
            }
            catch (Exception ex)
            {
                // Wraps any rendering failure with the size, level and level-0 box size, keeping
                // the original as the inner exception.
                throw new Exception($"Failed Testpattern {m_Width}x{m_Height} at level {level} with boxSize:0 {getBoxSize(0)}", ex);
            }
        }

        private int getBoxSize(int level)
        {
            // For level L, the cell is divided by the product of the height's L smallest prime
            // factors. At 1920x1080 the result is 120, 60, 30 and 15 for levels 0 to 3.
            var levelFactor = level == 0 ? 1 : primeFactors(m_Height).Take(level).Aggregate((a, b) => a * b);
            var factors = primeFactors(m_Height).ToList();
            // factors.Remove succeeds only while a matching height factor is left, so this keeps
            // the factors shared with the width (2,2,2,3,5 gives 120 at 1920x1080) and takes them
            // out of factors. The removal runs inside Aggregate, before the loop below reads the
            // list. No shared factor leaves the sequence empty, and Aggregate then throws
            // InvalidOperationException.
            var size = primeFactors(m_Width).Where(i => factors.Remove(i)).Reverse().Aggregate((a, b) => a * b);
            var minSize = ( m_Height / 12 )-1;
            // Multiplies in the largest unshared height factors until the size reaches a twelfth
            // of the height minus one (89 at 1080). At 1080, 120 is already large enough, so the
            // remaining 3,3 go unused.
            foreach (var fac in factors.AsEnumerable().Reverse())
            {
                if (size >= minSize)
                    break;
                size *= fac;
            }
            size /= levelFactor;
            return size;
        }

        private IEnumerable<int> getBoxSizes()
        {
            for (int i = 0; i < 4; i++)
            {
                // Lazy, so a caller that stops early only computes the levels it reads.
                yield return getBoxSize(i);
            }

        }
        private int getPhaseBoxSize()
        {
            // Picks the first level whose size is at most an eighth of the height (limit 136 at
            // 1080, giving 120). FirstOrDefault returns 0 when none qualifies, which falls back to
            // level 0.
            return getBoxSizes().FirstOrDefault(b => b < m_Height / 8 + 1) is int boxSize && boxSize != 0
                ? boxSize
                : getBoxSize(0);
        }

        private Rectangle logoAspectRect(Rectangle r, int srcWidth, int srcHeight)
        {
            // Scales to fit while keeping the aspect ratio, then centers. A 1000x500 source in a
            // 270x270 rectangle gives ratio 0.27, so 270x135 at a vertical offset of 67.
            var ratio = Math.Min((double)r.Width / srcWidth, (double)r.Height / srcHeight);
            var width = (int)Math.Round(srcWidth * ratio);
            var height = (int)Math.Round(srcHeight * ratio);

            return new Rectangle(r.Left + (r.Width - width) / 2, r.Top + (r.Height - height) / 2, width, height);
        }

        /// <summary>
        /// Pairs a grid cell's pixel rectangle with its center as fractions of the screen size, so
        /// drawPhase can filter cells by screen region.
        /// </summary>
        private class GridRect
        {
            public GridRect(float x, float y, Rectangle rect)
            {
                X = x;
                Y = y;
                Rect = rect;
            }

            public float X { get; }
            public float Y { get; }
            public Rectangle Rect { get; }
        }

    }

}
