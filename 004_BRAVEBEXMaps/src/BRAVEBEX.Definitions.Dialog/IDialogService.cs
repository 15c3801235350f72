namespace BRAVEBEX.Definitions.Dialog
{
    public interface IDialogService
    {
        /// <summary>Asks the user for a file; <paramref name="filter"/> in the "Name|*.ext|..." form of file dialogs.</summary>
        (bool Cancelled, string FilePath) GetFilePathFromUser(string title, string filter, string initialDirectory = "", bool saveFile = false);

        void WarnUser(string message);
    }
}
