/*
 * Runs a System.Threading.Timer that fires at once and then every tickInterval milliseconds. Each
 * tick adds the interval in whole seconds to a running total and passes the total to every
 * subscribed callback, on a thread-pool thread. StopHeartBeat disposes the timer.
 */
using System.Threading;
using System;
using System.Diagnostics;
using JalreRix.Components.Utils;

namespace JalreRix.Components;

public class HeartBeatManager : Singleton<HeartBeatManager>
{
    private Timer heartBeatTimer;

    private Action<long> TickAction;

    private long runningSeconds;

    private long tickInterval = 60 * 1000;

    public HeartBeatManager()
    {
        tickInterval = 60 * 1000;
        // Due time 0 makes the first tick fire immediately.
        heartBeatTimer = new Timer(HeartBeatMethod, null, 0, tickInterval);
    }

    public HeartBeatManager(long interval = 60 * 1000)
    {
        tickInterval = interval;
        heartBeatTimer = new Timer(HeartBeatMethod, null, 0, tickInterval);
    }

    public void StopHeartBeat()
    {
        try
        {
            heartBeatTimer?.Dispose();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"StopHeartBeat error: {ex.Message}");
        }
    }

    public void AddTickAction(Action<long> action)
    {
        TickAction += action;
    }

    public void RemoveTickAction(Action<long> action)
    {
        if (TickAction != null)
        {
            TickAction -= action;
        }
    }

    private void HeartBeatMethod(object state)
    {
        // With 60000 ms, the first call passes 60 and the next 120; integer division makes
        // intervals under 1000 ms add zero.
        runningSeconds += tickInterval / 1000;
        TickAction?.Invoke(runningSeconds);
    }
}
