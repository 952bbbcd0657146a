// Stand-in for the Crestron SDK (Crestron.SimplSharp): only the members the drivers call, working on plain .NET.
using System;

namespace Crestron.SimplSharp
{
    public static class CrestronConsole
    {
        public static void PrintLine(string message)
        {
            Console.WriteLine(message);
        }
    }

    public static class ErrorLog
    {
        public static void Warn(string message)
        {
            Console.Error.WriteLine("Warning: " + message);
        }
    }

    /// <summary>The string type that SIMPL+ hands to SIMPL# code.</summary>
    public class SimplSharpString
    {
        private readonly string _value;

        public SimplSharpString(string value)
        {
            _value = value ?? "";
        }

        public static implicit operator SimplSharpString(string value)
        {
            return new SimplSharpString(value);
        }

        public override string ToString()
        {
            return _value;
        }
    }

    public class IPAddress
    {
        private readonly System.Net.IPAddress _address;

        public IPAddress(string address)
        {
            _address = System.Net.IPAddress.Parse(address);
        }

        public override string ToString()
        {
            return _address.ToString();
        }
    }
}

namespace Crestron.SimplSharp.Net.Http
{
    /// <summary>A URL as the HTTP client interfaces name it; nothing reads its parts.</summary>
    public class UrlParser
    {
    }
}
