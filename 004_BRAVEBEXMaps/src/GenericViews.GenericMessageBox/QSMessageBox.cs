/*
 * Defines the message kinds and the three answers the message box service uses.
 */
namespace GenericViews.GenericMessageBox
{
    public enum QSMessageBoxType
    {
        Information,
        Important,
        Error,
        Ok,
        YesNo,
        Question
    }

    public enum QSMessageBoxResult
    {
        Yes,
        No,
        Cancel
    }
}
