/*
 * Tests the installer library's adding and removing of a DLL reference in a Config.xml kept under
 * a temp folder that is unique to each test instance. Each test writes a config for one version
 * with WriteConfig, calls the library, then reads the reference list back through Entries using
 * that version's XPath. Dispose deletes the configs for versions 7, 8 and 9. The last test checks
 * the library's process lookup against the test runner's own process.
 */
using System.Diagnostics;
using System.Xml;
using Altezo.SetupUtils;
using Xunit;

namespace EVDELIX.Tests;

// The installer's calls on a Config.xml laid out as the library names it: <folder>\NinjaTrader <v>\Config.xml.
public class SetupUtilsTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "setup-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Builds the path with backslashes to match the library's layout, e.g. version 8 gives
    /// folder\NinjaTrader 8\Config.xml.
    /// </summary>
    string ConfigFile(int version) => folder + "\\NinjaTrader " + version + "\\Config.xml";

    void WriteConfig(int version, params string[] entries)
    {
        string list = "<ArrayOfString>" + string.Concat(entries.Select(e => "<string>" + e + "</string>")) + "</ArrayOfString>";
        // Version 7 nests References inside Options, and any other version puts it straight under
        // the root, so the readers below need a different XPath for each.
        string body = version == 7 ? "<Options><References>" + list + "</References></Options>" : "<References>" + list + "</References>";
        File.WriteAllText(ConfigFile(version), "<NinjaTrader>" + body + "</NinjaTrader>");
    }

    string[] Entries(int version, string path)
    {
        var xml = new XmlDocument();
        xml.Load(ConfigFile(version));
        // If the path is missing, SelectSingleNode returns null and the test fails with a
        // NullReferenceException instead of an assertion.
        return xml.SelectSingleNode(path).ChildNodes.Cast<XmlNode>().Select(n => n.InnerText).ToArray();
    }

    public void Dispose()
    {
        foreach (int v in new[] { 7, 8, 9 })
            File.Delete(ConfigFile(v));
    }

    [Fact]
    public void AddsTheReferenceToAnEmptyListOnce()
    {
        WriteConfig(8);
        Assert.Equal(0, SetupUtils.UpdateConfigXML(8, folder, "EVDELIX.dll"));
        // The second call also returns 0, and the list still holds a single entry, so adding a
        // reference that is already there leaves it unchanged.
        Assert.Equal(0, SetupUtils.UpdateConfigXML(8, folder, "EVDELIX.dll"));
        // For version 8 the stored path starts with the *MyDocuments* token, not the given folder.
        Assert.Equal(new[] { @"*MyDocuments*\NinjaTrader 8\bin\Custom\EVDELIX.dll" }, Entries(8, "/NinjaTrader/References/ArrayOfString"));
    }

    [Fact]
    public void VersionSevenUsesTheOptionsNodeAndTheGivenPath()
    {
        WriteConfig(7, "Other.dll");
        SetupUtils.UpdateConfigXML(7, folder, "EVDELIX.dll");
        // Version 7 keeps the existing entry and appends a path built from the given folder
        // itself.
        Assert.Equal(new[] { "Other.dll", folder + @"\NinjaTrader 7\bin\Custom\EVDELIX.dll" }, Entries(7, "/NinjaTrader/Options/References/ArrayOfString"));
    }

    [Fact]
    public void RemovesEveryMatchingEntry()
    {
        // Removal matches entries that end with the file name, with or without a leading path, and
        // keeps Other.dll.
        WriteConfig(8, "a\\EVDELIX.dll", "EVDELIX.dll", "Other.dll", "b\\EVDELIX.dll");
        Assert.Equal(0, SetupUtils.RemoveFromConfigXML(8, folder, "EVDELIX.dll"));
        Assert.Equal(new[] { "Other.dll" }, Entries(8, "/NinjaTrader/References/ArrayOfString"));
    }

    [Fact]
    public void MissingConfigGivesMinusOne()
    {
        // No config file exists yet, so both calls return -1.
        Assert.Equal(-1, SetupUtils.UpdateConfigXML(8, folder, "EVDELIX.dll"));
        Assert.Equal(-1, SetupUtils.RemoveFromConfigXML(8, folder, "EVDELIX.dll"));

        // A config without the list of references, or read as a version the library does not know.
        File.WriteAllText(ConfigFile(8), "<NinjaTrader><Options/></NinjaTrader>");
        Assert.Equal(-1, SetupUtils.UpdateConfigXML(8, folder, "EVDELIX.dll"));
        Assert.Equal(-1, SetupUtils.RemoveFromConfigXML(8, folder, "EVDELIX.dll"));
        File.Copy(ConfigFile(8), ConfigFile(9));
        Assert.Equal(-1, SetupUtils.UpdateConfigXML(9, folder, "EVDELIX.dll"));
    }

    [Fact]
    public void TellsWhetherAProcessRuns()
    {
        // The runner's own process name must be found.
        Assert.True(SetupUtils.IsProcessRunning(Process.GetCurrentProcess().ProcessName));
        Assert.False(SetupUtils.IsProcessRunning("no-such-process-" + Guid.NewGuid().ToString("N")));
    }
}
