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
}
