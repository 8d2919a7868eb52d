/*
 * Counts down to a fixed end time. On each timer interval it raises Tick with the whole seconds
 * left. Once that reaches zero, it stops the timer and raises Tick with 0, followed by Completed.
 * Subscribe before calling Start; Dispose stops the timer and drops all handlers.
 */
using System;
using System.Timers;

namespace JalreRix.Components.Utils
{
    public class CountDownTimer
    {
        private System.Timers.Timer _timer;
        private readonly object _lock = new object();
        private bool _isTicking;

        public string Id { get; private set; }
        public DateTime EndTime { get; private set; }

        public event Action<string, long> Tick;
        public event Action<string> Completed;

        public CountDownTimer(string id, DateTime endTime, long interval = 1000)
        {
            Id = id;
            EndTime = endTime;
            _timer = new System.Timers.Timer(interval);
            _timer.AutoReset = true;
            _timer.Elapsed += OnTick;
        }

        public void Start()
        {
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public void Dispose()
        {
            Stop();
            _timer?.Dispose();
            Tick = null;
            Completed = null;
        }

        private void OnTick(object sender, ElapsedEventArgs e)
        {
            // Elapsed can fire on different thread-pool threads, so the lock makes one tick's
            // handlers finish before the next tick runs.
            lock (_lock) // 避免并发问题
            {
                if (_isTicking)
                    return;
                _isTicking = true;

                // Seconds are truncated toward zero, so 1.9 s left gives 1, and 0.5 s left already
                // counts as finished. EndTime is compared with local DateTime.Now.
                var remainingTime = (int)(EndTime - DateTime.Now).TotalSeconds;

                if (remainingTime <= 0)
                {
                    _timer.Stop();
                    Tick?.Invoke(Id, 0);
                    Completed?.Invoke(Id);
                }
                else
                {
                    Tick?.Invoke(Id, remainingTime);
                }

                _isTicking = false;
            }
        }
    }
}
