using System.Runtime.CompilerServices;
using NinjaTrader.NinjaScript;
using Xunit;

// The jobs share the host's and the package's static state (globals, settings, the licence client, the
// output window), so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVDELIX.Tests;

// Shared helpers: the host's user data folder (a temp folder, set before any test touches the host's
// Globals), the start's bars file, and a run of the start as the start does it, its printed text kept.
public static class TestHost
{
    public static readonly string UserDataDir = Path.Combine(Path.GetTempPath(), "evdelix-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Init()
    {
        Environment.SetEnvironmentVariable("NT_USERDATADIR", UserDataDir);
        // The licence API address: this machine, where no licence server listens.
        Environment.SetEnvironmentVariable("EVDELIX_API_URL", "http://127.0.0.1:9/api");
    }

    public static string Root
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "EVDELIX.slnx")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }

    public static string BarsCsv => Path.Combine(Root, "examples", "Start", "bars.csv");

    // Runs `Start <kind> <name> <csv> --set ...`; options.Setup and options.Terminate as HostRun takes them.
    public static (NinjaScriptBase Script, string Text) Run(string kind, string name, HostRun.Options options = null, params string[] set)
    {
        var o = options ?? new HostRun.Options();
        var text = new StringWriter();
        o.Out = text;
        foreach (var s in set)
            o.Set.Add(new KeyValuePair<string, string>(s.Split('=')[0], s.Substring(s.IndexOf('=') + 1)));
        var script = HostRun.Run(kind, name, BarsCsv, o);
        return (script, text.ToString());
    }
}
