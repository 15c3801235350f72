/*
 * Shows a WPF MessageBox and reports the pressed button as a QSMessageBoxResult. The captions pick
 * the button set through Buttons, the type picks the icon and title, and waitForAnswer decides
 * whether the dialog runs synchronously or is queued on the dispatcher.
 */
using System;
using System.Windows;
using GenericViews.GenericMessageBox;

namespace GenericViews.Dialogs
{
    /// <summary>Shows messages in a WPF <see cref="MessageBox"/> on the UI thread.</summary>
    public class MessageBoxService : IMessageBoxService
    {
        public void Notify(QSMessageBoxType type, string message, string button1Text = "", string button2Text = "", string button3Text = "",
            Action<QSMessageBoxResult>? onButtonClicked = null, Window? owner = null, bool topmost = false, bool waitForAnswer = true,
            string? dontShowAgainText = null)
        {
            void Show()
            {
                // Captions only decide which buttons appear; their text is not shown, since
                // MessageBox uses its own labels.
                MessageBoxButton buttons = Buttons(type, button1Text != "", button2Text != "", button3Text != "");
                MessageBoxImage image = type switch
                {
                    QSMessageBoxType.Error => MessageBoxImage.Error,
                    QSMessageBoxType.Important => MessageBoxImage.Warning,
                    QSMessageBoxType.YesNo or QSMessageBoxType.Question => MessageBoxImage.Question,
                    _ => MessageBoxImage.Information
                };
                // Topmost takes effect only without an owner, because the owner overload takes no
                // options.
                MessageBoxOptions options = topmost && owner == null ? MessageBoxOptions.DefaultDesktopOnly : MessageBoxOptions.None;
                // The title is the type name, e.g. "Error".
                MessageBoxResult result = owner != null
                    ? MessageBox.Show(owner, message, type.ToString(), buttons, image)
                    : MessageBox.Show(message, type.ToString(), buttons, image, MessageBoxResult.None, options);
                // OK counts as Yes, and any other result, such as closing the box, becomes Cancel.
                onButtonClicked?.Invoke(result switch
                {
                    MessageBoxResult.Yes or MessageBoxResult.OK => QSMessageBoxResult.Yes,
                    MessageBoxResult.No => QSMessageBoxResult.No,
                    _ => QSMessageBoxResult.Cancel
                });
            }

            var dispatcher = Application.Current?.Dispatcher;
            // Without an application the box shows on the calling thread. When waiting on the UI
            // thread it shows inline, and when waiting on another thread Invoke blocks until
            // answered. When not waiting, BeginInvoke queues it and returns at once.
            if (dispatcher == null || (waitForAnswer && dispatcher.CheckAccess()))
                Show();
            else if (waitForAnswer)
                dispatcher.Invoke(Show);
            else
                dispatcher.BeginInvoke(Show);
        }

        public void Notify(QSMessageBoxType type, string message, Window? owner, bool topmost)
        {
            // Passes no captions, so the type alone picks the buttons.
            Notify(type, message, owner: owner, topmost: topmost);
        }

        // A caption shows its button (1 = yes, 2 = cancel, 3 = no); without captions the type decides.
        static MessageBoxButton Buttons(QSMessageBoxType type, bool yes, bool cancel, bool no)
        {
            // For example, Question with no captions gives YesNo, captions 1 and 3 give YesNo, and
            // captions 1 and 2 give OKCancel.
            if (!yes && !cancel && !no)
                return type is QSMessageBoxType.YesNo or QSMessageBoxType.Question ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            if (no)
                return cancel ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo;
            return cancel ? MessageBoxButton.OKCancel : MessageBoxButton.OK;
        }
    }
}
