using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;
using Janus.Crestron.Bowers_And_Wilkins.CDA_2_Zone.IP;
using Xunit;

/// <summary>
/// The driver as the control system joins it, against the stand-in amplifier on a free loopback port.
/// </summary>
public class DriverTests : IDisposable
{
    /// <summary>
    /// Port 0 lets the operating system pick a free port, and the amplifier reads the chosen one
    /// back into Port.
    /// </summary>
    private readonly Amplifier _amplifier = new Amplifier(0);
    private readonly AVSwitch_Bowers_And_Wilkins_CDA_2_Zone_IP _driver = new AVSwitch_Bowers_And_Wilkins_CDA_2_Zone_IP();

    private AAudioVideoSwitcherProtocol Protocol
    {
        get { return _driver.DeviceProtocol; }
    }

    public void Dispose()
    {
        Protocol?.Dispose();
        _amplifier.Stop();
    }

    /// <summary>
    /// Console.SetOut is process-wide, so output from any thread during the action is caught as
    /// well. The finally block puts the old writer back even when the action throws.
    /// </summary>
    internal static string Capture(Action action)
    {
        var writer = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(writer);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return writer.ToString();
    }

    /// <summary>
    /// Polls up to 200 times at 25 ms each, which is about 5 seconds. It then checks once more
    /// inside Assert.True, so a timeout fails the test instead of passing silently.
    /// </summary>
    private static void WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 200 && !condition(); i++)
        {
            Thread.Sleep(25);
        }
        Assert.True(condition());
    }

    /// <summary>
    /// Gives null when the driver data has no extender with that identifier.
    /// </summary>
    private AudioVideoExtender Extender(int zone)
    {
        return Protocol.GetExtenderByApiIdentifier("OUTPUT#" + zone);
    }

    private void Start()
    {
        _driver.Initialize(IPAddress.Loopback, _amplifier.Port);
        // Connected alone is not enough, because the CDA link reports connected before it sends
        // the STATUS lines. Waiting for STATUS 2 as well means every later Received comparison
        // starts with exactly STATUS 1, STATUS 2.
        WaitFor(() => _driver.Connected && _amplifier.Received.Contains("STATUS 2"));
    }

    // Waits for a volume's feedback, so all sent before it has arrived.
    private void Sync(uint volume)
    {
        Protocol.ExtenderSetVolume(Extender(2), volume);
        // If zone 2 already showed this volume, the wait would pass at once. The tests only call
        // this with 7, while the amplifier's zones start at 0.
        WaitFor(() => Extender(2).VolumePercent == volume);
    }

    [Fact]
    public void Start_ConnectsAndTakesEachZoneState()
    {
        _amplifier.Zones[0].Volume = 30;
        _amplifier.Zones[1].Muted = true;
        _amplifier.Zones[1].PowerIsOn = true;
        Start();
        // The amplifier answers each STATUS with the preset state, so the values arrive as
        // feedback without any command being sent.
        WaitFor(() => Extender(1).VolumePercent == 30 && Extender(2).Muted && Extender(2).PowerIsOn);
        Assert.False(Extender(1).Muted || Extender(1).PowerIsOn);
    }

    [Fact]
    public void ZoneCommands_ReachAmplifierAndFeedbackReachesExtender()
    {
        Start();
        // MUTE toggles in the amplifier, so the unmuted zone 2 becomes muted.
        Protocol.ExtenderMute(Extender(2));
        WaitFor(() => Extender(2).Muted);
        Protocol.ExtenderMuteOff(Extender(2));
        WaitFor(() => !Extender(2).Muted);
        Protocol.ExtenderMuteOn(Extender(1));
        WaitFor(() => Extender(1).Muted);
        Protocol.ExtenderPowerOn(Extender(1));
        WaitFor(() => Extender(1).PowerIsOn);
        Protocol.ExtenderPowerOff(Extender(1));
        WaitFor(() => !Extender(1).PowerIsOn);
        Protocol.ExtenderSetVolume(Extender(1), 45);
        WaitFor(() => Extender(1).VolumePercent == 45);
        // Zone 1 is still muted from MuteOn, because the power commands that followed leave mute
        // alone.
        Assert.True(_amplifier.Zones[0].Volume == 45 && _amplifier.Zones[0].Muted && !_amplifier.Zones[1].Muted);
    }

    [Fact]
    public void UnparsedOrForeignZone_SendsNothing()
    {
        Start();
        // OUTPUT#x has no zone number and OUTPUT#3 is past the two zones, so none of these three
        // requests reaches the amplifier.
        Protocol.ExtenderSetVolume(new AudioVideoExtender { ApiIdentifier = "OUTPUT#x" }, 10);
        Protocol.ExtenderMute(new AudioVideoExtender { ApiIdentifier = "OUTPUT#3" });
        Protocol.ExtenderPowerOn(new AudioVideoExtender { ApiIdentifier = "OUTPUT#3" });
        Sync(7);
        Assert.Equal(new[] { "STATUS 1", "STATUS 2", "VOL 2 7" }, _amplifier.Received);
    }

    [Fact]
    public void AmplifierClosingTheLink_TurnsConnectedFalse()
    {
        Start();
        // Stop closes the amplifier's side of every link. The driver's reader then ends, and the
        // link reports disconnected.
        _amplifier.Stop();
        WaitFor(() => !_driver.Connected);
    }

    [Fact]
    public void UserAttributes_PassOnlyValidNetworkSettingsAndSupportSetsDebugLevel()
    {
        Start();
        foreach (string value in new[] { "255.0.255.0", "", "00:11:22:33:44", "255.255.255.0", "00:11:22:33:44:55" })
        {
            Protocol.SetUserAttribute("SubnetMask", value);
            Protocol.SetUserAttribute("MACAddress", value);
        }
        Sync(7);
        Assert.Equal(new[] { "STATUS 1", "STATUS 2", "SUBNET 255.255.255.0", "MAC 00:11:22:33:44:55", "VOL 2 7" }, _amplifier.Received);

        try
        {
            string output = Capture(() =>
            {
                Protocol.SetUserAttribute("Support", "debug v");
                Janus.Debug.Debug.DBG.v("verbose now");
            });
            Assert.Contains("verbose now", output);
        }
        finally
        {
            // Puts the debug level back to i even if an assert failed, so verbose logging does not
            // leak into later tests.
            Janus.Debug.Debug.ConsoleCommand(new[] { "debug", "i" });
        }
    }

    [Fact]
    public void Routing_IsLoggedAndSendsNothing()
    {
        Start();
        string output = Capture(() =>
        {
            Protocol.RouteAudioInput("INPUT#1", "OUTPUT#2");
            Protocol.RouteVideoInput("INPUT#2", "OUTPUT#1");
        });
        Sync(7);
        // The full log text is matched, including its arrow separators and spacing.
        Assert.Contains("RouteAudioInput, inputId ====> INPUT#1 , outputId ====> OUTPUT#2", output);
        Assert.Contains("RouteVideoInput", output);
        Assert.Equal(new[] { "STATUS 1", "STATUS 2", "VOL 2 7" }, _amplifier.Received);
    }

    [Fact]
    public void PairedDevice_CarriesItsInformationAndTakesTheLinkStatus()
    {
        // No Initialize here: SetConnectionStatus alone moves Connected, so this test needs no
        // amplifier link.
        var driver = new AVSwitch_Bowers_And_Wilkins_CDA_2_Zone_IP("7", "Kitchen", "Ceiling");
        var info = driver.PairedDeviceInformation;
        Assert.Equal("7 Kitchen Ceiling", string.Join(" ", info.Id, info.Name, info.Information));
        driver.SetConnectionStatus(true);
        Assert.True(driver.Connected);
        driver.SetConnectionStatus(false);
        Assert.False(driver.Connected);
    }

    [Fact]
    public void Dispose_ClosesTheLinkAndNoFeedbackArrivesAfter()
    {
        Start();
        // The amplifier adds a link on its own accept thread, so the count can lag behind the
        // driver's Connected.
        WaitFor(() => _amplifier.Links.Count == 1);
        Protocol.Dispose();
        WaitFor(() => _amplifier.Links.Count == 0);
        // The callbacks were detached first, so the link's end is not reported either.
        Thread.Sleep(100);
        Assert.True(_driver.Connected);
    }
}
