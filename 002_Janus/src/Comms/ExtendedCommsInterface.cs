namespace Janus.Comms
{
	/// <summary>
	/// Adds an overload that sends an object message instead of raw bytes.
	/// </summary>
	internal interface ExtendedCommsInterface : CommsInterface
	{
		void SendData(object msg);
	}
}
