using Crestron.SimplSharp;

namespace Janus.MessageHandler
{
    /// <summary>
    /// Tags where a message falls relative to a block: alone, at its start or end, inside it, or
    /// none.
    /// </summary>
    internal enum BlockTagsType
    {
        SINGLE,
        BLOCKSTART,
        BLOCKEND,
        INBLOCK,
        NONE
    }
}
