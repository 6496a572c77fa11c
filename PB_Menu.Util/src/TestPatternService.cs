/*
 * Renders a chosen test pattern as one bitmap spanning every screen and shows it in a borderless
 * window covering the union of the screen bounds. The settings decide whether display numbers,
 * machine name and IP address are drawn and whether the window is topmost. At most one overlay
 * exists at a time.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PB_Menu.Util.ConfigProviders;
using Sellaza.Log;
using Sellaza.Testpattern;

namespace PB_Menu.Util
{
    /// <summary>
    /// Shows a test pattern over all screens in a borderless form, with the computer name, display
    /// IDs and IP address as the test-pattern settings say.
    /// </summary>
    public class TestPatternService : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(TestPatternService));
        private readonly ITestPatternConfigProvider _config;
        private readonly SystemStatusProvider _statusProvider;
        private Form _overlay;

        public TestPatternService(ITestPatternConfigProvider config, SystemStatusProvider statusProvider)
        {
            _config = config;
            _statusProvider = statusProvider;
        }

        /// <summary>
        /// Replaces any overlay already shown.
        /// </summary>
        public void ShowTestPatternOverlay(int id)
        {
            HideTestPatternOverlay();
            // Each screen becomes its 1-based index, or -1 when display IDs are off, paired with
            // its bounds; two screens give indices 1 and 2.
            var screens = Screen.AllScreens.Select((s, i) => (_config.ShowDisplayID ? i + 1 : -1, s.Bounds)).ToList();
            var name = _config.ShowComputerName ? Environment.MachineName : string.Empty;
            var ip = _config.ShowIpAddress ? _statusProvider.GetIpAddress()?.ToString() ?? string.Empty : string.Empty;
            var image = PatternGenerator.GenerateForScreens(screens, (PatternKind)id, name, ip);
            // Aggregate without a seed throws on an empty sequence; screens at (0,0,1920,1080) and
            // (1920,0,1920,1080) unite to (0,0,3840,1080).
            var bounds = screens.Select(s => s.Bounds).Aggregate(Rectangle.Union);

            _overlay = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.Manual,
                ShowInTaskbar = false,
                TopMost = !_config.MenuAboveTestPattern,
                Bounds = bounds,
                BackgroundImage = image,
                BackgroundImageLayout = ImageLayout.None
            };
            // The bitmap lives exactly as long as the window and is disposed whenever the window
            // closes.
            _overlay.FormClosed += (s, e) => image.Dispose();
            _overlay.Show();
            Log.Info($"Test pattern {(PatternKind)id} shown over {screens.Count} screen(s)");
        }

        public void HideTestPatternOverlay()
        {
            // Close raises FormClosed, which frees the bitmap; Dispose then releases the window
            // itself.
            _overlay?.Close();
            _overlay?.Dispose();
            _overlay = null;
        }

        public void Dispose() => HideTestPatternOverlay();
    }
}
