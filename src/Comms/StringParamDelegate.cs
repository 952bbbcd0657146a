/*
 * Delegate type for callbacks that take one SimplSharpString, the Crestron SIMPL# string type.
 */
using Crestron.SimplSharp;

namespace Janus.Comms
{
    internal delegate void StringParamDelegate(SimplSharpString str);
}
