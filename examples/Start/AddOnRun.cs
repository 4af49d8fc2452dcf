// The `addon` verb: plays the host for the add-on: SetDefaults, Configure (services start), a few
// one-second timer ticks, Terminated (services stop); then prints the licence client's answers, the
// log and the files written under the user data folder.
using EVDELIX.Common;
using EVDELIX.Core.License;
using NinjaTrader.NinjaScript;

static class AddOnRun
{
    public static int Run(string[] args)
    {
        int ticks = args.Length > 1 && int.TryParse(args[1], out int n) ? n : 3;
        if (Environment.GetEnvironmentVariable("EVDELIX_API_URL") == null)
            Environment.SetEnvironmentVariable("EVDELIX_API_URL", "http://127.0.0.1:9/api");
        Console.WriteLine("user data folder: " + NinjaTrader.Core.Globals.UserDataDir);
        Console.WriteLine("licence API: " + Environment.GetEnvironmentVariable("EVDELIX_API_URL"));
        // The host finds the add-on in the assembly by name and creates it. Its type overrides the host's
        // window methods (WPF parameters), so it cannot be loaded on a machine without WPF: then the start
        // plays the add-on's own part, which starts and stops the services through Globals.
        NinjaScript addOn = null;
        try
        {
            var type = typeof(Constants).Assembly.GetType("NinjaTrader.NinjaScript.AddOns.MarketProfitPack", true);
            addOn = (NinjaScript)Activator.CreateInstance(type);
        }
        catch (Exception e) { Console.WriteLine($"add-on MarketProfitPack cannot be created here: {e.GetType().Name}: {e.Message.Split('\n')[0]}"); }
        if (addOn != null)
        {
            Step(addOn, State.SetDefaults);
            Console.WriteLine($"add-on: {addOn.Name} - {addOn.Description}");
        }
        Console.WriteLine("-- Configure: services start");
        Do(addOn, State.Configure, "Start");
        Thread.Sleep(ticks * 1000 + 500);
        var manager = EvdelixLicenseManager.Instance;
        var request = manager.API?.CurrentRequest;
        Console.WriteLine($"licence request: {request?.Command} -> " + (request == null ? "not sent" : request.Response.HasError ? $"error level {request.Response.Error.Level}: {request.Response.Error.Message}" : request.Response.HasData ? "answered" : "no answer (nothing was posted)"));
        Console.WriteLine($"licences: {manager.Licenses?.Count}, licence file: {File.Exists(Constants.License_File)}");
        foreach (Product product in Enum.GetValues(typeof(Product)))
            if (product.IsLicensed())
                Console.WriteLine($"VerifyLicense({product}) = {Verify(manager, product)}");
        Console.WriteLine("-- Terminated: services stop");
        Do(addOn, State.Terminated, "Stop");
        Console.WriteLine("services stopped: licence client " + (manager.API == null ? "stopped" : "running") + ", one-second timer ticks after stop: " + TicksAfterStop());
        foreach (var file in Directory.Exists(Constants.Path_Root) ? Directory.GetFiles(Constants.Path_Root, "*", SearchOption.AllDirectories).OrderBy(f => f) : Enumerable.Empty<string>())
        {
            Console.WriteLine("== " + Path.GetRelativePath(NinjaTrader.Core.Globals.UserDataDir, file));
            if (file.StartsWith(Constants.Path_Log))
                Console.Write(File.ReadAllText(file));
        }
        return 0;
    }

    static void Do(NinjaScript addOn, State state, string globalsMethod)
    {
        if (addOn != null) { Step(addOn, state); return; }
        try { typeof(Constants).Assembly.GetType("EVDELIX.Common.Globals", true).GetMethod(globalsMethod).Invoke(null, null); }
        catch (Exception e)
        {
            e = e.InnerException ?? e;
            Console.WriteLine($"Error on calling 'OnStateChange' method ({state}): {e.GetType().Name}: {e.Message}");
        }
    }

    // The host logs an exception thrown by a script's OnStateChange and goes on.
    static void Step(NinjaScript script, State state)
    {
        try { script.SetState(state); }
        catch (Exception e) { Console.WriteLine($"Error on calling 'OnStateChange' method ({state}): {e.GetType().Name}: {e.Message}"); }
    }

    // A refusal shows a licence dialog first; it needs WPF, which this machine lacks. The refusal is
    // cached before the dialog, so the check asked again answers from the cache.
    static string Verify(EvdelixLicenseManager manager, Product product)
    {
        try { return manager.VerifyLicense(product).ToString(); }
        catch (Exception e) { return $"{manager.VerifyLicense(product)} (refusal dialog needs WPF: {e.GetType().Name})"; }
    }

    static int TicksAfterStop()
    {
        int count = 0;
        OnSecondTimerHandler handler = e => count++;
        OneSecondTimer.Instance.Tick += handler;
        Thread.Sleep(1500);
        OneSecondTimer.Instance.Tick -= handler;
        return count;
    }
}
