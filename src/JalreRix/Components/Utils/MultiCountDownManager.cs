/*
 * Keeps named countdowns that survive restarts. Each id maps to a CountDownTimer that ends at an
 * absolute time. After every change, all ids with their end times are written to timers.bin in the
 * app's roaming data folder. The constructor restores the unexpired entries from that file. Tick
 * and Completed re-raise the timers' events with the id, and completion removes the timer and
 * rewrites the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JalreRix.Data;

namespace JalreRix.Components.Utils
{
    public class MultiCountDownManager : Singleton<MultiCountDownManager>
    {
        public event Action<string, long> Tick;
        public event Action<string> Completed;

        private Dictionary<string, CountDownTimer> timers = new();
        private readonly string SaveFilePath;
        public MultiCountDownManager()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppConfig.AppName);
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            this.SaveFilePath = Path.Combine(folder, "timers.bin");
            this.RestoreAll();
        }
        /// <summary>
        /// An existing id is left running unless overrideTimer is true, in which case the old timer
        /// is stopped, disposed and replaced. The end time counts from now, so Start("a", 60) at
        /// 10:00:00 ends at 10:01:00. The file is saved before the timer starts.
        /// </summary>
        public void Start(string id, long seconds, long interval = 1000, bool overrideTimer = false)
        {
            if (timers.TryGetValue(id, out var oldTimer))
            {
                if (!overrideTimer)
                    return;
                oldTimer.Stop();
                oldTimer.Dispose();
                timers.Remove(id);
            }
            var targetTime = DateTime.Now.AddSeconds(seconds);
            var timer = new CountDownTimer(id, targetTime, interval);
            timer.Tick += (tid, sec) => Tick?.Invoke(tid, sec);
            timer.Completed += OnTimerCompleted;
            this.timers[id] = timer;
            this.SaveAll();
            timer.Start();
        }


        public void RestoreAll()
        {
            foreach (var data in this.LoadAll())
            {
                // The cast truncates toward zero, so an entry with 0.8 s left is dropped rather
                // than restored. The interval is not stored, so restored timers always tick every
                // 1000 ms. Expired entries stay in the file until the next SaveAll.
                if ((int)(data.EndTime - DateTime.Now).TotalSeconds > 0)
                {
                    var timer = new CountDownTimer(data.Id, data.EndTime, 1000);
                    timer.Tick += (tid, sec) => Tick?.Invoke(tid, sec);
                    timer.Completed += OnTimerCompleted;
                    this.timers[data.Id] = timer;
                    timer.Start();
                }

            }
        }

        /// <summary>
        /// Unknown ids are ignored, and the file is rewritten only when a timer was removed.
        /// </summary>
        public void Stop(string id)
        {
            if (this.timers.TryGetValue(id, out var timer))
            {
                timer.Stop();
                this.timers.Remove(id);
                this.SaveAll();
            }
        }

        private void OnTimerCompleted(string id)
        {
            this.timers.Remove(id);
            this.Completed?.Invoke(id);
            this.SaveAll();
        }


        /// <summary>
        /// Returns -1 for an unknown id, otherwise whole seconds left, truncated and never below 0.
        /// With 59.9 s left it returns 59.
        /// </summary>
        public int GetRemainingSeconds(string id)
        {
            if (!this.timers.ContainsKey(id))
                return -1;
            var res = (int)(this.timers[id].EndTime - DateTime.Now).TotalSeconds;
            return res >= 0 ? res : 0;
        }
        private void SaveAll()
        {
            // FileMode.Create truncates, so the file always holds exactly the current set. The
            // layout is an Int32 count, then for each timer an Int32 byte length, the UTF-8 id
            // bytes and the end time as Int64 ticks.
            using var writer = new BinaryWriter(File.Open(this.SaveFilePath, FileMode.Create));
            writer.Write(this.timers.Count);

            foreach (var timer in this.timers.Values)
            {
                byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(timer.Id);
                writer.Write(nameBytes.Length);
                writer.Write(nameBytes);
                writer.Write(timer.EndTime.Ticks);
            }
        }

        private List<TimerData> LoadAll()
        {
            if (!File.Exists(this.SaveFilePath)) return new();
            var list = new List<TimerData>();
            try
            {
                using var reader = new BinaryReader(File.OpenRead(this.SaveFilePath));

                // Any read failure, for example a file cut short, throws inside the loop and
                // discards every entry, even those already read.
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    int nameLen = reader.ReadInt32();
                    string name = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(nameLen));
                    long endTimeTicks = reader.ReadInt64();
                    list.Add(new TimerData { Id = name, EndTime = new DateTime(endTimeTicks) });
                }
            }
            catch (Exception)
            {
                // 文件被截断或损坏：不恢复任何计时
                return new();
            }
            return list;
        }

        /// <summary>
        /// Carries one saved entry from LoadAll to RestoreAll.
        /// </summary>
        private class TimerData
        {
            public string Id;
            public DateTime EndTime;
        }
    }
}
