// Stand-in for the Cvte.Windows application shell, timers and strings: a single-instance WPF
// application, a repeating timer bound to the creator's synchronization context, and string
// resources looked up in the application's resources.
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Cvte.IO;

namespace Cvte.Windows
{
    /// <summary>
    /// One instance runs per user; a second start hands its command line to the first and exits.
    /// </summary>
    public class SingleInstanceApp : Application
    {
        private readonly Mutex _instanceMutex;

        public SingleInstanceApp()
        {
            var id = $"{Assembly.GetEntryAssembly()?.GetName().Name}-{Environment.UserName}";
            var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            _instanceMutex = new Mutex(true, @"Local\" + id, out var isFirst);
            if (!isFirst)
            {
                SendToFirstInstance(id, args);
                Environment.Exit(0);
            }

            new Thread(() => ListenOtherInstances(id)) { IsBackground = true }.Start();
        }

        public event EventHandler<OtherInstanceStartedUpEventArgs> OtherInstanceStartedUp;

        private static void SendToFirstInstance(string id, string[] args)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", id, PipeDirection.Out))
                {
                    pipe.Connect(3000);
                    var writer = new BinaryWriter(pipe);
                    writer.Write(args.Length);
                    foreach (var arg in args) writer.Write(arg);
                    writer.Flush();
                }
            }
            catch (Exception e)
            {
                Log.Error("传递启动参数失败", e);
            }
        }

        private void ListenOtherInstances(string id)
        {
            while (true)
            {
                try
                {
                    using (var pipe = new NamedPipeServerStream(id, PipeDirection.In))
                    {
                        pipe.WaitForConnection();
                        var reader = new BinaryReader(pipe);
                        var args = new string[reader.ReadInt32()];
                        for (var i = 0; i < args.Length; i++) args[i] = reader.ReadString();
                        Dispatcher.BeginInvoke(new Action(() =>
                            OtherInstanceStartedUp?.Invoke(this, new OtherInstanceStartedUpEventArgs(args))));
                    }
                }
                catch (Exception e)
                {
                    Log.Error("接收启动参数失败", e);
                }
            }
        }
    }

    public class OtherInstanceStartedUpEventArgs : EventArgs
    {
        public OtherInstanceStartedUpEventArgs(string[] commandLineArgs)
        {
            CommandLineArgs = commandLineArgs;
        }

        public string[] CommandLineArgs { get; }
    }
}

namespace Cvte.Windows.Threading
{
    /// <summary>
    /// Runs an action every interval until stopped, on the synchronization context it was made on
    /// (the WPF dispatcher in the program), else on a pool thread.
    /// </summary>
    public class DispatcherTask
    {
        private readonly int _milliseconds;
        private readonly Action _action;
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private readonly object _lock = new object();
        private Timer _timer;

        public DispatcherTask(int milliseconds, Action action)
        {
            _milliseconds = milliseconds;
            _action = action;
        }

        public bool HasStarted { get; private set; }

        public void Start()
        {
            lock (_lock)
            {
                if (HasStarted) return;
                HasStarted = true;
                _timer = new Timer(_ => Tick(), null, _milliseconds, _milliseconds);
            }
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        public void Stop()
        {
            lock (_lock)
            {
                HasStarted = false;
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>Runs the action once after the given time.</summary>
        public static DispatcherTask Start(int milliseconds, Action action)
        {
            DispatcherTask task = null;
            task = new DispatcherTask(milliseconds, () =>
            {
                task.Stop();
                action();
            });
            task.Start();
            return task;
        }

        private void Tick()
        {
            if (_context == null) Run();
            else _context.Post(_ => Run(), null);
        }

        private void Run()
        {
            if (HasStarted) _action();
        }
    }
}

namespace Cvte.Windows.Localization
{
    public static class Lang
    {
        /// <summary>The string resource of that key in the application's resources, else the key.</summary>
        public static string Get(string key) => Application.Current?.TryFindResource(key) as string ?? key;
    }
}
