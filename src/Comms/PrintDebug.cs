/*
 * Delegate type for debug printing callbacks that take one string.
 */
using System;

namespace Janus.Comms
{
    delegate void PrintDebug(String str);
}
