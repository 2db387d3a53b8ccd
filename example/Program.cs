// Does the control system's part: makes the driver, initializes it with the amplifier's address and
// hands it the requests typed on standard input, one a line.
using System;
using System.Net;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;
using Janus.Crestron.Bowers_And_Wilkins.CDA_2_Zone.IP;

public static class Program
{
    public static void Main(string[] args)
    {
        var driver = args.Length > 4 ? new AVSwitch_Bowers_And_Wilkins_CDA_2_Zone_IP(args[2], args[3], args[4]) : new AVSwitch_Bowers_And_Wilkins_CDA_2_Zone_IP();
        if (driver.PairedDeviceInformation != null)
        {
            Console.WriteLine(driver.PairedDeviceInformation);
        }
        // args[0] must parse as an IP address and args[1] as a number. Otherwise Parse throws here
        // and the program ends before reading any request.
        driver.Initialize(IPAddress.Parse(args[0]), int.Parse(args[1]));
        // Read only after Initialize, since before it DeviceProtocol can be null, as the tests'
        // null check allows.
        AAudioVideoSwitcherProtocol protocol = driver.DeviceProtocol;
        // Makes the protocol's Log calls print, so routing requests show their log line.
        protocol.EnableLogging = true;

        string line;
        // ReadLine gives null at the end of input, which ends the loop and disposes the protocol.
        while ((line = Console.ReadLine()) != null)
        {
            // RemoveEmptyEntries keeps repeated spaces from making empty words. An empty line
            // gives no words and so the help text.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                Run(driver, protocol, words);
            }
            catch (Exception ex)
            {
                // A missing word or a bad number throws inside Run. The error is printed beside
                // its line and the loop goes on.
                Console.WriteLine(string.Format("{0} : {1}", line, ex.Message));
            }
        }
        protocol.Dispose();
    }

    private static void Run(AVSwitch_Bowers_And_Wilkins_CDA_2_Zone_IP driver, AAudioVideoSwitcherProtocol protocol, string[] words)
    {
        // A lambda, so words[1] is read only by requests that name a zone, and a bare status
        // cannot fail on it. An unknown zone such as "mute 3" gets a new OUTPUT#3 extender, and
        // the request still goes to the driver.
        Func<AudioVideoExtender> zone = () => protocol.GetExtenderByApiIdentifier("OUTPUT#" + words[1]) ?? new AudioVideoExtender { ApiIdentifier = "OUTPUT#" + words[1] };
        switch (words.Length > 0 ? words[0] : "")
        {
            case "volume": protocol.ExtenderSetVolume(zone(), uint.Parse(words[2])); break;
            case "mute": protocol.ExtenderMute(zone()); break;
            case "muteon": protocol.ExtenderMuteOn(zone()); break;
            case "muteoff": protocol.ExtenderMuteOff(zone()); break;
            case "poweron": protocol.ExtenderPowerOn(zone()); break;
            case "poweroff": protocol.ExtenderPowerOff(zone()); break;
            case "routeaudio": protocol.RouteAudioInput(words[1], words[2]); break;
            case "routevideo": protocol.RouteVideoInput(words[1], words[2]); break;
            // Rejoins words from index 2 with single spaces, so "attribute Support debug v" passes
            // the value "debug v".
            case "attribute": protocol.SetUserAttribute(words[1], string.Join(" ", words, 2, words.Length - 2)); break;
            // Only the word 1 counts as connected; any other word disconnects.
            case "link": driver.SetConnectionStatus(words[1] == "1"); break;
            case "status":
                Console.WriteLine(string.Format("Connected : {0}", driver.Connected));
                for (int number = 1; number <= driver.NumZones; number++)
                {
                    // A null extender here throws on the next line, and Main catches and prints
                    // it.
                    AudioVideoExtender extender = protocol.GetExtenderByApiIdentifier("OUTPUT#" + number);
                    Console.WriteLine(string.Format("{0} : volume {1}, muted {2}, power {3}", extender.ApiIdentifier, extender.VolumePercent, extender.Muted, extender.PowerIsOn));
                }
                break;
            default:
                Console.WriteLine("Commands : volume Z N, mute|muteon|muteoff|poweron|poweroff Z, routeaudio|routevideo IN OUT, attribute ID VALUE..., link 0|1, status");
                break;
        }
    }
}
