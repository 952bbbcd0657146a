using Crestron.SimplSharp;

namespace Janus.MessageHandler
{
    /// <summary>
    /// Called with the MessageItem whose wait has timed out.
    /// </summary>
    internal delegate void MessageTimedOutDelegate(MessageItem msg);
}
