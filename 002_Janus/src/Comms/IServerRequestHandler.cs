using System;

namespace Janus.Comms
{
	/// <summary>
	/// Receives a response as a single string.
	/// </summary>
	internal interface IServerRequestHandler
	{
		void HandleResponse(String response);
	}
}
