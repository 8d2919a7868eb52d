/*
 * Routes UI requests from anywhere in the app to handlers that a view registers through set-only
 * properties. These requests cover navigation, going back, dialogs, balloon tips, the main window,
 * a restart request and a server list reload. Navigation, back and dialog show/hide requests are
 * queued and run one at a time, and each is awaited before the next starts. The other requests
 * call their handler at once on the caller's thread. A request whose handler is unset does
 * nothing.
 */
using JalreRix.Components.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace JalreRix.Data
{
    public class EventCenter : Singleton<EventCenter>
    {
        /// <summary>
        /// Holds the pending queued requests, guarded by _lock together with _isRunning. _isRunning
        /// is true exactly while a RunQueue loop is draining the queue, so at most one loop runs at
        /// a time.
        /// </summary>
        private readonly Queue<Func<Task>> _taskQueue = new();
        private readonly object _lock = new();
        private bool _isRunning = false;

        private Func<UserControl, Task>? mOnShowDialogEvent;
        private Func<UserControl?, Task>? mOnHideDialogEvent;
        private Func<Type, Task>? mOnNavigationEvent;
        private Action? mOnBackPage;
        private Action? mOnShowMainWindow;
        private Action<string, string>? mOnShowBalloonTip;
        private Func<AlertWindow>? mOnShowSingleDialog;
        private Action? mOnLoadDyServerList;
        /// <summary>
        /// If Nav is called twice in a row, the second navigation starts only after the task from
        /// the first handler completes.
        /// </summary>
        public void Nav(Type destination)
        {
            Enqueue(async () =>
            {
                if (mOnNavigationEvent != null)
                {
                    await mOnNavigationEvent.Invoke(destination);
                }
            });
        }
        public void BackPage()
        {
            Enqueue(() =>
            {
                mOnBackPage?.Invoke();
                return Task.CompletedTask;
            });
        }

        public void ShowDialog(UserControl dialog)
        {
            Enqueue(async () =>
            {
                if (mOnShowDialogEvent != null)
                {
                    await mOnShowDialogEvent.Invoke(dialog);
                }
            });
        }

        /// <summary>
        /// Null is passed to the handler unchanged, and the registered handler decides what it
        /// means.
        /// </summary>
        public void HideDialog(UserControl? dialog = null)
        {
            Enqueue(async () =>
            {
                if (mOnHideDialogEvent != null)
                {
                    await mOnHideDialogEvent.Invoke(dialog);
                }
            });
        }

        /// <summary>
        /// These bypass the queue and run synchronously, so they can overlap a queued request that
        /// is still awaiting. ShowSingleDialog returns null when no handler is set.
        /// </summary>
        public void ShowBalloonTip(string title, string message) => mOnShowBalloonTip?.Invoke(title, message);
        public void ShowMainWindow() => mOnShowMainWindow?.Invoke();
        public void RequestAdminRestart() => OnRequestAdminRestart?.Invoke();
        public AlertWindow ShowSingleDialog() => mOnShowSingleDialog?.Invoke();
        /// <summary>
        /// Each setter replaces the single stored handler. There is no getter and no way to
        /// register a second subscriber.
        /// </summary>
        public Func<UserControl, Task> OnShowDialogEvent { set => mOnShowDialogEvent = value; }
        public Func<UserControl, Task> OnHideDialogEvent { set => mOnHideDialogEvent = value; }
        public Func<Type, Task> OnNavigationEvent { set => mOnNavigationEvent = value; }
        public Action<string, string> OnShowBalloonTip { set => mOnShowBalloonTip = value; }
        public Action OnBackPage { set => mOnBackPage = value; }
        public Action OnShowMainWindow { set => mOnShowMainWindow = value; }
        public Func<AlertWindow> OnShowSingleDialog { set => mOnShowSingleDialog = value; }
        /// <summary>
        /// Unlike the others, this handler is readable, and its internal setter limits assignment
        /// to this assembly.
        /// </summary>
        public Action OnRequestAdminRestart { get; internal set; }

        /// <summary>
        /// Adding the request and checking whether a loop is running share one lock, so no request
        /// is left behind after RunQueue sees an empty queue. The loop starts on the calling thread
        /// while the lock is still held, which Monitor allows because it is reentrant. As a result,
        /// the first request runs up to its first pending await before Enqueue returns. A handler
        /// that calls Nav synchronously simply queues behind itself.
        /// </summary>
        private void Enqueue(Func<Task> taskProducer)
        {
            lock (_lock)
            {
                _taskQueue.Enqueue(taskProducer);
                if (!_isRunning)
                {
                    _isRunning = true;
                    _ = RunQueue(); // Fire and forget
                }
            }
        }

        private async Task RunQueue()
        {
            while (true)
            {
                Func<Task>? nextTask = null;
                lock (_lock)
                {
                    if (_taskQueue.Count > 0)
                    {
                        nextTask = _taskQueue.Dequeue();
                    }
                    else
                    {
                        // This flag is cleared under the same lock that found the queue empty, so
                        // the next Enqueue starts a fresh loop.
                        _isRunning = false;
                        break;
                    }
                }

                // An exception from one request is written to the console and the loop moves on,
                // so a failing handler does not stall later requests.
                try
                {
                    await nextTask();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Event queue error: {ex}");
                }
            }
        }

        internal void LoadDyServerList()
        {
            mOnLoadDyServerList?.Invoke();
        }

        public Action OnLoadDyServerList { set => mOnLoadDyServerList = value; }
    }
}
