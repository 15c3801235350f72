/*
 * Shows WPF open and save file dialogs and warning message boxes.
 */
using System.Windows;
using Microsoft.Win32;

namespace BRAVEBEX.Definitions.Dialog
{
    /// <summary>File dialogs and warnings of the WPF program.</summary>
    public class DialogService : IDialogService
    {
        public (bool Cancelled, string FilePath) GetFilePathFromUser(string title, string filter, string initialDirectory = "", bool saveFile = false)
        {
            // Both dialog kinds derive from FileDialog, so one set of settings serves opening and
            // saving.
            FileDialog dialog = saveFile ? new SaveFileDialog() : new OpenFileDialog();
            dialog.Title = title;
            dialog.Filter = filter;
            dialog.InitialDirectory = initialDirectory;

            // ShowDialog returns a nullable bool; anything but true (cancelled or closed) yields
            // Cancelled with an empty path.
            return dialog.ShowDialog() == true ? (false, dialog.FileName) : (true, string.Empty);
        }

        public void WarnUser(string message)
        {
            MessageBox.Show(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
