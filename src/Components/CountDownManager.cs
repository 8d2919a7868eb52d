/*
 * Holds no state; GetRandomRemainingTime returns zero on every call.
 */
using System.Timers;

namespace JalreRix.Components;

public class CountDownManager
{
    public CountDownManager()
    {
    }

    public int GetRandomRemainingTime()
    {
        return 0;
    }
}
