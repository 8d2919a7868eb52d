/*
 * Declares connection states: connected, disconnected and connecting.
 */
namespace JalreRix.ViewModel
{
    public enum ConnectState
    {
        Connected,
        Disconnected,
        Connecting
    }
}
