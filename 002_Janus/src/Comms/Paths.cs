using Crestron.SimplSharp;

namespace Janus.Comms
{
	/// <summary>
	/// Callback type that carries a SimplSharpString.
	/// </summary>
	internal delegate void StringParamDelegate (SimplSharpString str);
}
