/*
 * Wraps System.Threading.Timer as a named timer that can be armed once, armed repeating, or
 * stopped, and reports each firing to Callback with itself as the argument.
 */
using Crestron.SimplSharp;
using Janus.Debug;

namespace Janus.Timer
{
	internal delegate void TimerCallback(AsyncTimer firedBy);

	/// <summary>
	/// A named timer that calls Callback on a pool thread, once or repeating, until Stop.
	/// </summary>
	internal class AsyncTimer : System.IDisposable
	{
		private readonly string _name;
		private readonly System.Threading.Timer _timer;

		public TimerCallback Callback { get; set; }

		public AsyncTimer(string name)
		{
			_name = name;
			_timer = new System.Threading.Timer(_fire);
		}

		public void CreateTimer(int dueMs)
		{
			_timer.Change(dueMs, System.Threading.Timeout.Infinite);
		}

		public void CreateTimerWithRepeat(int dueMs, int repeatMs)
		{
			_timer.Change(dueMs, repeatMs);
		}

		public void Stop()
		{
			// Setting both times to Infinite disarms the timer without disposing it, so it can be
			// armed again.
			_timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
		}

		public void Dispose()
		{
			_timer.Dispose();
		}

		private void _fire(object state)
		{
			// Reads Callback into a local once so that a concurrent change to null cannot happen
			// between the check and the call.
			TimerCallback callback = Callback;
			if (callback != null)
			{
				callback(this);
			}
		}

		public override string ToString()
		{
			return _name;
		}
	}
}
