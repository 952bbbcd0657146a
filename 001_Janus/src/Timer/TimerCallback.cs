using Crestron.SimplSharp;

namespace Janus.Timer
{
    /// <summary>
    /// Receives the AsyncTimer that fired, so one callback can serve several timers.
    /// </summary>
    internal delegate void TimerCallback(AsyncTimer firedBy);
}
