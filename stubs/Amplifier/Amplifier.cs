// Stand-in for the Bowers & Wilkins CDA amplifier, not the real device: plays it on 127.0.0.1 with
// the driver's line protocol, keeping each zone's volume, mute and power.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Applies each command and answers a zone command or STATUS z with that zone's three state lines.
/// </summary>
public class Amplifier
{
    public class Zone
    {
        public int Volume;
        public bool Muted;
        public bool PowerIsOn;
    }

    public readonly Zone[] Zones = { new Zone(), new Zone() };
    public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
    public readonly List<TcpClient> Links = new List<TcpClient>();
    private readonly TcpListener _listener;

    public Amplifier(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public int Port { get; }

    public static void Main(string[] args)
    {
        Console.WriteLine("Amplifier on 127.0.0.1:" + new Amplifier(int.Parse(args[0])).Port);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Stop()
    {
        _listener.Stop();
        lock (Links)
        {
            Links.ForEach(link => link.Close());
        }
    }

    private void Accept()
    {
        try
        {
            while (true)
            {
                TcpClient link = _listener.AcceptTcpClient();
                lock (Links)
                {
                    Links.Add(link);
                }
                new Thread(delegate () { Serve(link); }) { IsBackground = true }.Start();
            }
        }
        catch (Exception)
        {
        }
    }

    private void Serve(TcpClient link)
    {
        try
        {
            var reader = new StreamReader(link.GetStream(), Encoding.ASCII);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                Received.Enqueue(line);
                string answer = Apply(line.Split(' '));
                Console.Write("Amplifier received : " + line + "\n" + answer);
                link.GetStream().Write(Encoding.ASCII.GetBytes(answer));
            }
        }
        catch (Exception)
        {
        }
        lock (Links)
        {
            Links.Remove(link);
        }
        link.Close();
    }

    private string Apply(string[] words)
    {
        int number;
        int volume = 0;
        if (words.Length < 2 || !int.TryParse(words[1], out number) || number < 1 || number > Zones.Length
            || (words[0] == "VOL" && (words.Length < 3 || !int.TryParse(words[2], out volume))))
        {
            return "";
        }

        Zone zone = Zones[number - 1];
        switch (words[0])
        {
            case "VOL":
                zone.Volume = volume;
                break;
            case "MUTE":
                zone.Muted = !zone.Muted;
                break;
            case "MUTEON":
            case "MUTEOFF":
                zone.Muted = words[0] == "MUTEON";
                break;
            case "POWERON":
            case "POWEROFF":
                zone.PowerIsOn = words[0] == "POWERON";
                break;
            case "STATUS":
                break;
            default:
                return "";
        }
        return string.Format("VOL {0} {1}\r\nMUTE {0} {2}\r\nPOWER {0} {3}\r\n", number, zone.Volume, zone.Muted ? 1 : 0, zone.PowerIsOn ? 1 : 0);
    }
}
