using System;
using Crestron.SimplSharp;

namespace Janus.Debug
{
	/// <summary>
	/// Named debug output. Errors always print; debug and info lines print only while debugging is
	/// switched on by ConsoleCommand. Output goes to the console, or to the logger that
	/// OnCheckCustomLogger returns when it returns one.
	/// </summary>
	public class Debug
	{
		private static bool _enabled;

		private readonly string _name;

		public Func<Debug, Action<string>> OnCheckCustomLogger { get; set; }

		public Debug(string name)
		{
			_name = name;
		}

		public void d(string message)
		{
			if (_enabled)
			{
				write("DEBUG", message);
			}
		}

		public void i(string message)
		{
			if (_enabled)
			{
				write("INFO", message);
			}
		}

		public void e(string message)
		{
			write("ERROR", message);
		}

		public void dbin(string label, byte[] bytes)
		{
			d(label + " " + hexify(bytes));
		}

		private void write(string level, string message)
		{
			string line = level + " " + _name + ": " + message;
			Action<string> logger = (OnCheckCustomLogger != null) ? OnCheckCustomLogger(this) : null;
			if (logger != null)
			{
				logger(line);
			}
			else
			{
				CrestronConsole.PrintLine(line);
			}
		}

		public static string hexify(byte[] bytes)
		{
			return BitConverter.ToString(bytes).Replace('-', ' ');
		}

		/// <summary>
		/// words[0] names the debug command; a second word "off" switches debugging off, anything
		/// else switches it on.
		/// </summary>
		public static void ConsoleCommand(string[] words)
		{
			_enabled = words.Length < 2 || words[1].ToLower() != "off";
			ConsoleOut("Janus debug " + (_enabled ? "on" : "off"));
		}

		public static void ConsoleOut(string text)
		{
			CrestronConsole.PrintLine(text);
		}
	}
}
