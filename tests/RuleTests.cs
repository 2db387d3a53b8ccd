/*
 * Checks the installer-input rules in IP and the debug console command, with no network involved.
 * The assembly attribute runs all tests one at a time, because the debug level and Console.Out are
 * process-wide and DriverTests changes both.
 */
using Janus.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RuleTests
{
    [Fact]
    public void NetMask_OneBitsMustStandLeftOfZeroBits()
    {
        Assert.True(IP.validateNetMask("255.255.255.0"));
        Assert.True(IP.validateNetMask("255.255.128.0"));
        // All ones passes, because ~bits is 0 and 0 & 1 is 0.
        Assert.True(IP.validateNetMask("255.255.255.255"));
        Assert.False(IP.validateNetMask("255.255.255"));
        Assert.False(IP.validateNetMask("255.255.255.x"));
        Assert.False(IP.validateNetMask("255.255.256.0"));
        // The part "-1" fails because NumberStyles.None allows no sign.
        Assert.False(IP.validateNetMask("255.255.-1.0"));
        Assert.False(IP.validateNetMask("255.0.255.0"));
        Assert.False(IP.validateNetMask("255.255.255.1"));
    }

    [Fact]
    public void MacAddress_SixHexPairsSplitByOneSeparator()
    {
        Assert.True(IP.validateMacAddress("00:1a:2B:3c:4D:5e"));
        Assert.True(IP.validateMacAddress("00-1A-2B-3C-4D-5E"));
        // Mixed separators fail, because \1 requires the first separator to repeat.
        Assert.False(IP.validateMacAddress("00:1A-2B:3C:4D:5E"));
        Assert.False(IP.validateMacAddress("00:1A:2B:3C:4D"));
        Assert.False(IP.validateMacAddress("00:1A:2B:3C:4D:5G"));
        Assert.False(IP.validateMacAddress("001A.2B3C.4D5E"));
        // The \z anchor rejects a trailing newline, which $ would have let through.
        Assert.False(IP.validateMacAddress("00:1A:2B:3C:4D:5E\n"));
    }

    [Fact]
    public void DebugCommand_SetsTheLevelThatLogsPassThrough()
    {
        var DBG = Janus.Debug.Debug.DBG;
        try
        {
            string output = DriverTests.Capture(() =>
            {
                Janus.Debug.Debug.ConsoleCommand(new[] { "debug", "e" });
                DBG.i("info at e");
                DBG.e("error at e");
                Janus.Debug.Debug.ConsoleCommand(new[] { "debug", "off" });
                DBG.e("error at off");
                Janus.Debug.Debug.ConsoleCommand(new[] { "debug", "V" });
                DBG.v("verbose at v");
                Janus.Debug.Debug.ConsoleCommand(new[] { "debug", "d" });
                DBG.v("verbose at d");
                DBG.d("debug at d");
                Janus.Debug.Debug.ConsoleCommand(new[] { "debug", "x" });
            });
            // Each command echoes its level. At e, the i message is dropped; at off, even e is
            // dropped. V is taken as v. At d, v is dropped but d passes. The unknown x leaves d in
            // place and prints it again.
            Assert.Equal("Debug level : e|error at e|Debug level : off|Debug level : v|verbose at v|Debug level : d|debug at d|Debug level : d|", output.Replace(System.Environment.NewLine, "|"));
        }
        finally
        {
            Janus.Debug.Debug.ConsoleCommand(new[] { "debug", "i" });
        }
    }
}
