// Example of MCICSharp: loads the module named on the command line, prints a key's value in a
// few types and reports when that key changes.
using System;
using System.Threading;
using MCICSharp;

internal static class Program
{
    private static int Main(string[] args)
    {
        var name = args[0];
        var key = args.Length > 1 ? args[1] : "volume";
        var loader = new ModuleLoader();
        if (!loader.Contains(name))
        {
            Console.WriteLine($"No module {name}");
            return 1;
        }

        var module = loader.LoadModule(name);
        Console.WriteLine($"{key}: string={module.GetString(key, "-")} int={module.GetInteger(key, -1)} double={module.GetDouble(key, -1)} bool={module.GetBoolean(key, false)}");
        var changed = new ManualResetEvent(false);
        module.Observe(key, msg =>
        {
            Console.WriteLine($"Changed: {msg}");
            changed.Set();
        });
        Console.WriteLine($"Waiting up to 30 s for {key} to change...");
        var isChanged = changed.WaitOne(30000);
        module.UnObserver(key);
        return isChanged ? 0 : 2;
    }
}
