namespace Sellaza.Testpattern
{
    using System.Drawing;

    /// <summary>
    /// Placeholder art: the phase tiles and logos are blank, transparent bitmaps until the real
    /// images are added. Each property returns a new bitmap, as generated resource classes do, so
    /// patterns drawn on several threads never share one.
    /// </summary>
    internal static class PatternResources
    {
        public static Bitmap Classic1 => Blank(8, 8);
        public static Bitmap Classic2 => Blank(8, 8);
        public static Bitmap Classic3 => Blank(8, 8);
        public static Bitmap Classic4 => Blank(8, 8);
        public static Bitmap Classic5 => Blank(8, 8);
        public static Bitmap Classic6 => Blank(8, 8);
        public static Bitmap Classic7 => Blank(8, 8);
        public static Bitmap Classic8 => Blank(8, 8);
        public static Bitmap Classic9 => Blank(8, 8);
        public static Bitmap Classic10 => Blank(8, 8);
        public static Bitmap Classic11 => Blank(8, 8);
        public static Bitmap Classic12 => Blank(8, 8);

        internal static Bitmap Blank(int width, int height) => new Bitmap(width, height);
    }

    internal static class LogoResources
    {
        public static Bitmap Pandoras_Box_Logo_RGB_positiv_solid => PatternResources.Blank(400, 100);
        public static Bitmap infinity => PatternResources.Blank(200, 100);
        public static Bitmap infinity_white => PatternResources.Blank(200, 100);
        public static Bitmap infinity_white_shadow => PatternResources.Blank(200, 100);
        public static Bitmap infinity_blue_shadow => PatternResources.Blank(200, 100);
    }
}
