namespace Sellaza.Testpattern
{
    /// <summary>
    /// The patterns PatternGenerator.Generate can draw, in the order it switches on them.
    /// </summary>
    public enum PatternKind
    {
        Black,
        Calibrate,
        ColorBars,
        ColorGradients,
        Geometry,
        Grayscale,
        Phase,
        PixelRasterFine,
        PixelRasterHigh,
        PixelRasterLow,
        PixelRasterMid,
        DesktopLogo
    }
}
