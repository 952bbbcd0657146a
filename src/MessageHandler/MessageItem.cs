namespace Janus.MessageHandler
{
	/// <summary>
	/// Raised with the message whose wait for a reply expired.
	/// </summary>
	internal delegate void MessageTimedOutDelegate(MessageItem msg);

	/// <summary>
	/// Classifies a received tag by its role in a block that spans several messages.
	/// </summary>
	internal enum BlockTagsType
	{
		/// <summary>
		/// Message tag is a single tag completing a block of data
		/// </summary>
		SINGLE,
		/// <summary>
		/// The opening tag for an inductive block of data
		/// </summary>
		BLOCKSTART,
		/// <summary>
		/// The closing tag for an inductive block of data
		/// </summary>
		BLOCKEND,
		/// <summary>
		/// Some other tag in the middle if an an inductive block of data, no extraction of data
		/// </summary> 
		INBLOCK,
		/// <summary>
		/// Not a known Block tag
		///	</summary>
		NONE
	}

	/// <summary>
	/// One message for the handler's queue: the text to send, the tag handed back with its reply,
	/// how long to wait for that reply, how often to send it again, and its priority (higher goes
	/// first).
	/// </summary>
	internal class MessageItem
	{
		public string Message { get; private set; }
		public string Tag { get; private set; }
		public BlockTagsType BlockTag { get; private set; }
		public int TimeoutMs { get; private set; }
		public int Retries { get; private set; }
		public int Priority { get; private set; }

		public MessageItem(string message, string tag, BlockTagsType blockTag, int timeoutMs, int retries, int priority)
		{
			Message = message;
			Tag = tag;
			BlockTag = blockTag;
			TimeoutMs = timeoutMs;
			Retries = retries;
			Priority = priority;
		}
	}
}
