// The host's part: loads the receiver driver and the surround extension against the address given, prints
// every event of the host stand-in, and turns each line typed into one driver call.
using System;
using System.Linq;
using Crestron.SimplSharp;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.DeviceTypes.RADAVReceiver;
using Crestron.RAD.Drivers.AVReceivers;

public static class Program
{
    public static void Main(string[] args)
    {
        // The first argument, if any, is the receiver's address; with none, the loopback address
        // is used. The driver and the extension both connect to port 50000 of it.
        IPAddress address = new IPAddress(args.Length > 0 ? args[0] : "127.0.0.1");
        AvReceiver receiver = new AvReceiver();
        receiver.Initialize(address, 50000);
        // ReceiverProtocol is read only after Initialize, because the driver builds its protocol
        // there and the property is not set before.
        AAVReceiverProtocol protocol = receiver.ReceiverProtocol;
        // Every report from the protocol, whatever its name, is printed as name = value.
        protocol.StateChanged += (what, value) => Console.WriteLine("event: " + what + " = " + value);

        AVRExtension extension = new AVRExtension();
        // Subscribed before Initialize, so a commit raised during Initialize is printed as well.
        extension.Committed += () => PrintExtension(extension);
        extension.Initialize(address, 50000);

        string line;
        // ReadLine returns null at the end of input, which ends the loop; only then are the
        // extension and the driver disposed.
        while ((line = Console.ReadLine()) != null)
        {
            // Blank lines are skipped without a message; other lines go to Run trimmed, and a
            // false result, from an unknown command or an argument it cannot use, prints the line
            // as typed.
            if (line.Trim().Length > 0 && !Run(receiver, protocol, extension, line.Trim()))
            {
                Console.WriteLine("no such command: " + line);
            }
        }
        extension.Dispose();
        receiver.Dispose();
    }

    private static void PrintExtension(AVRExtension extension)
    {
        // The casts expect these three properties with these types; a property of another type
        // makes the cast throw.
        ObjectList list = (ObjectList)extension.Properties["surroundButtonSource"];
        Console.WriteLine("surround: [" + string.Join(", ", list.Objects.Select(item => item.GetValue<string>("Name").Value)) + "]"
            + " label=" + ((PropertyValue<string>)extension.Properties["surroundButtonsLabel"]).Value
            + " title=" + ((PropertyValue<string>)extension.Properties["titlestate"]).Value
            + " connected=" + extension.Connected);
    }

    private static bool Run(AvReceiver receiver, AAVReceiverProtocol p, AVRExtension extension, string line)
    {
        CommonCommandGroupType zone2 = CommonCommandGroupType.Zone2;
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // The caller passes a trimmed, non-empty line, so words holds at least one word. "zone2
        // volume 30" gives inZone2 true, command "zone2 volume" and argument "30"; "zone2" alone
        // stays the command "zone2" and matches no case.
        bool inZone2 = words[0].ToLower() == "zone2" && words.Length > 1;
        string command = inZone2 ? "zone2 " + words[1].ToLower() : words[0].ToLower();
        string argument = string.Join(" ", words.Skip(inZone2 ? 2 : 1));
        uint number;
        // Only a whole non-negative number parses; "-3" or "4.5" stays text, so "bass -3" finds no
        // case and is reported as no such command.
        bool isNumber = uint.TryParse(argument, out number);
        VideoConnections video;
        AudioConnections audio;

        // These commands take the argument as text or ignore it, so they match on the command
        // alone; "connect now" still connects.
        switch (command)
        {
            case "connect":
                receiver.Connect();
                return true;
            case "disconnect":
                receiver.Disconnect();
                return true;
            case "reconnect":
                receiver.Reconnect();
                return true;
            case "support":
                p.SetUserAttribute("Support", argument);
                return true;
            case "surround":
                extension.SendCommand("surroundItemSelected", argument);
                return true;
            case "video":
            case "zone2 video":
                // The parse ignores case and also accepts a number for an enum value; text that
                // names no member returns false, reported as no such command.
                if (!Enum.TryParse(argument, true, out video))
                {
                    return false;
                }
                if (inZone2) p.OverrideZoneSetVideoInputSource(zone2, video); else p.SetVideoInput(video);
                return true;
            case "audio":
            case "zone2 audio":
                if (!Enum.TryParse(argument, true, out audio))
                {
                    return false;
                }
                if (inZone2) p.OverrideZoneSetAudioInputSource(zone2, audio); else p.SetAudioInput(audio);
                return true;
        }

        // The key is the command plus "#" when the argument is a number, otherwise plus the
        // argument in lower case: "Volume 40" becomes "volume #" and calls SetVolume(40), and
        // "mute Toggle" becomes "mute toggle".
        switch (command + " " + (isNumber ? "#" : argument.ToLower()))
        {
            case "power on": p.PowerOn(); break;
            case "power off": p.PowerOff(); break;
            case "volume #": p.SetVolume(number); break;
            case "volume up": p.PressVolumeUp(); break;
            case "volume down": p.PressVolumeDown(); break;
            case "mute on": p.MuteOn(); break;
            case "mute off": p.MuteOff(); break;
            case "mute toggle": p.Mute(); break;
            case "bass #": p.SetBass((int)number); break;
            case "bass up": p.BassUp(CommandAction.None); break;
            case "bass down": p.BassDown(CommandAction.None); break;
            case "treble #": p.SetTreble((int)number); break;
            case "treble up": p.TrebleUp(CommandAction.None); break;
            case "treble down": p.TrebleDown(CommandAction.None); break;
            // Zone-two cases call the Override zone methods with Zone2; their bool result is
            // ignored, so a command the protocol does not handle still counts as run.
            case "zone2 power on": p.OverrideZonePowerOn(zone2); break;
            case "zone2 power off": p.OverrideZonePowerOff(zone2); break;
            case "zone2 power toggle": p.OverrideZonePowerToggle(zone2); break;
            case "zone2 mute on": p.OverrideZoneMuteOn(zone2); break;
            case "zone2 mute off": p.OverrideZoneMuteOff(zone2); break;
            case "zone2 mute toggle": p.OverrideZoneMute(zone2); break;
            case "zone2 volume #": p.OverrideZoneSetVolume(zone2, number); break;
            case "zone2 volume up": p.OverrideZoneIncrementVolume(zone2); break;
            case "zone2 volume down": p.OverrideZoneDecrementVolume(zone2); break;
            // Max Volume is passed as the typed text, not the parsed number, and only when that
            // text is a whole number.
            case "maxvolume #": p.SetUserAttribute("Max Volume", argument); break;
            default: return false;
        }
        return true;
    }
}
