using System;

namespace Janus.Comms
{
	/// <summary>
	/// Callback for debug text output.
	/// </summary>
	internal delegate void PrintDebug(String str);
}
