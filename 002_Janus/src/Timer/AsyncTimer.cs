using Crestron.SimplSharp;
using Janus.Debug;

namespace Janus.Timer
{
	/// <summary>
	/// Timer callback that passes the timer that fired, so one handler can serve several timers.
	/// </summary>
	internal delegate void TimerCallback(AsyncTimer firedBy);
}
