// The start: plays the host's part for one job named on the command line and prints what the host would show.
using Altezo.SetupUtils;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 0)
            return Usage();
        switch (args[0])
        {
            case "setup": return Setup(args);
            case "indicator":
            case "column": return HostRun.Run(args);
            case "addon": return AddOnRun.Run(args);
            default: return Usage();
        }
    }

    static int Usage()
    {
        Console.Error.WriteLine("usage: Start setup add|remove <ntVersion> <folder> <indicator>");
        Console.Error.WriteLine("       Start setup running <processName>");
        Console.Error.WriteLine("       Start indicator|column <Name> <bars.csv> [options]");
        Console.Error.WriteLine("       Start addon [ticks]");
        return 2;
    }

    // The installer's part: calls the setup library and prints its answer and the Config.xml after the call.
    static int Setup(string[] args)
    {
        if (args.Length == 3 && args[1] == "running")
        {
            Console.WriteLine(SetupUtils.IsProcessRunning(args[2]));
            return 0;
        }
        if (args.Length != 5 || !int.TryParse(args[2], out int version))
            return Usage();
        int result = args[1] switch
        {
            "add" => SetupUtils.UpdateConfigXML(version, args[3], args[4]),
            "remove" => SetupUtils.RemoveFromConfigXML(version, args[3], args[4]),
            _ => int.MinValue
        };
        if (result == int.MinValue)
            return Usage();
        Console.WriteLine(result);
        string file = args[3] + "\\NinjaTrader " + version + "\\Config.xml";
        if (File.Exists(file))
            Console.WriteLine(File.ReadAllText(file));
        return 0;
    }
}
