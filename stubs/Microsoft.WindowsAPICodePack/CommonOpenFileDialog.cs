// Stand-in for the Windows API Code Pack's open-file dialog (not served here), compiled only: it
// shows WPF's OpenFileDialog.
using System.Collections.Generic;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        public bool Multiselect { get; set; }

        public IEnumerable<string> FileNames { get; private set; } = new string[0];

        public CommonFileDialogResult ShowDialog()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = Multiselect };
            if (dialog.ShowDialog() != true) return CommonFileDialogResult.Cancel;
            FileNames = dialog.FileNames;
            return CommonFileDialogResult.Ok;
        }
    }
}
