using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace BRAVEBEX.Definitions.General
{
    public static class QSDispatcher
    {
        static QSThreadDispatcher? _main;

        /// <summary>
        /// The UI thread: the first thread asking that has a synchronization context (in the WPF program, the
        /// dispatcher's). Until one has asked, work runs on the calling thread.
        /// </summary>
        public static QSThreadDispatcher MainDispatcher
        {
            get
            {
                if (_main is not null)
                {
                    return _main;
                }
                var current = new QSThreadDispatcher(Thread.CurrentThread, SynchronizationContext.Current);
                if (SynchronizationContext.Current is not null)
                {
                    _main = current;
                }
                return current;
            }
        }
    }

    /// <summary>Runs work synchronously on one thread through its synchronization context.</summary>
    public sealed class QSThreadDispatcher
    {
        readonly SynchronizationContext? _context;

        internal QSThreadDispatcher(Thread thread, SynchronizationContext? context)
        {
            Thread = thread;
            _context = context;
        }

        public Thread Thread { get; }

        public void Invoke(Action action) => Invoke<object?>(() => { action(); return null; });

        /// <summary>Runs <paramref name="func"/> on the thread and returns its result; its exception is rethrown here.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (Thread.CurrentThread == Thread || _context is null)
            {
                return func();
            }
            T result = default!;
            ExceptionDispatchInfo? error = null;
            _context.Send(_ =>
            {
                try
                {
                    result = func();
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
            }, null);
            error?.Throw();
            return result;
        }
    }
}
