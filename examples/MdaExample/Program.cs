// Example of the MDA client library: connects to the MDA server, sets the wake-on-LAN state,
// reads it back and prints the notification the server sends.
using System;
using System.Threading.Tasks;
using SOLLEVO.MDA.Communication.MdaMessage;
using SOLLEVO.MDA.Communication.Utils;
using Client = SOLLEVO.MDA.Communication.MdaClient.MdaClient;

internal static class Program
{
    private static async Task<int> Main(string[] args)
    {
        var wolState = args.Length == 0 || bool.Parse(args[0]);
        Client.Init("MdaExample");
        var client = Client.GetInstance();
        var notified = new TaskCompletionSource<MdaJsonNotify>();
        client.NotifyReceived += (s, notify) => notified.TrySetResult(notify);
        client.Start();
        if (!client.IsConnected)
        {
            client.Stop();
            return 1;
        }

        Console.WriteLine($"SetWolState({wolState}) -> {await new SetWolStateRequest(wolState).Request<bool>()}");
        Console.WriteLine($"GetWolState -> {await new GetWolStateRequest().Request<bool>()}");
        if (await Task.WhenAny(notified.Task, Task.Delay(3000)) == notified.Task)
        {
            var notify = notified.Task.Result;
            Console.WriteLine($"Notification: {notify.ServiceName}.{notify.EventName}({notify.Argument})");
        }

        client.Stop();
        return 0;
    }
}
