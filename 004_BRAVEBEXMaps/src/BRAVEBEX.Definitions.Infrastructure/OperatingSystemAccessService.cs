/*
 * Moves a file to the Windows recycle bin through the Visual Basic file-system helper, showing
 * only error dialogs, not a progress dialog.
 */
using Microsoft.VisualBasic.FileIO;

namespace BRAVEBEX.Definitions.Infrastructure
{
    /// <summary>Calls into the Windows shell.</summary>
    public class OperatingSystemAccessService : IOperatingSystemAccessService
    {
        public void MoveToRecycleBin(string filePath)
        {
            FileSystem.DeleteFile(filePath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
        }
    }
}
