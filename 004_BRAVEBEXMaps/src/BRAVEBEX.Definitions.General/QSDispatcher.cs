using System.Windows;
using System.Windows.Threading;

namespace BRAVEBEX.Definitions.General
{
    public static class QSDispatcher
    {
        static Dispatcher? _firstUsed;

        /// <summary>
        /// Dispatcher of the application's UI thread; without a WPF application, the dispatcher of the thread
        /// that asked first.
        /// </summary>
        public static Dispatcher MainDispatcher =>
            Application.Current?.Dispatcher ?? (_firstUsed ??= Dispatcher.CurrentDispatcher);
    }
}
