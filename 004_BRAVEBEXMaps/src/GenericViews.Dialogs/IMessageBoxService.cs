using System;
using System.Windows;
using GenericViews.GenericMessageBox;

namespace GenericViews.Dialogs
{
    public interface IMessageBoxService
    {
        /// <summary>
        /// Shows a message box. Buttons 1 to 3 answer <see cref="QSMessageBoxResult.Yes"/>, <see cref="QSMessageBoxResult.Cancel"/>
        /// and <see cref="QSMessageBoxResult.No"/>; an empty caption hides a button. <paramref name="onButtonClicked"/> gets the answer.
        /// </summary>
        void Notify(QSMessageBoxType type, string message, string button1Text = "", string button2Text = "", string button3Text = "",
            Action<QSMessageBoxResult>? onButtonClicked = null, Window? owner = null, bool topmost = false, bool waitForAnswer = true,
            string? dontShowAgainText = null);

        void Notify(QSMessageBoxType type, string message, Window? owner, bool topmost);
    }
}
