// Stand-in for Gma.System.MouseKeyHook, the global keyboard hook: key events are read from the
// feed file named by STUB_KEYHOOK_FEED, one a line ("down F24", "up F24", "down Control+F24"),
// and raised as a global hook would report them.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Gma.System.MouseKeyHook.Implementation;

namespace Gma.System.MouseKeyHook
{
    public interface IKeyboardMouseEvents
    {
        event KeyEventHandler KeyDown;

        event KeyEventHandler KeyUp;
    }

    public static class Hook
    {
        /// <summary>
        /// One shared instance serves every caller, unlike the library, whose GlobalEvents makes a
        /// new hook each call.
        /// </summary>
        private static readonly Lazy<IKeyboardMouseEvents> Global = new Lazy<IKeyboardMouseEvents>(() => new KeyFeedEvents());

        public static IKeyboardMouseEvents GlobalEvents() => Global.Value;
    }
}

namespace Gma.System.MouseKeyHook.Implementation
{
    internal class KeyFeedEvents : IKeyboardMouseEvents
    {
        private string _feed;
        private long _position;

        public KeyFeedEvents()
        {
            new Thread(ReadFeed) { IsBackground = true, Name = "KeyFeed" }.Start();
        }

        public event KeyEventHandler KeyDown;

        public event KeyEventHandler KeyUp;

        private void ReadFeed()
        {
            while (true)
            {
                Thread.Sleep(20);
                var feed = Environment.GetEnvironmentVariable("STUB_KEYHOOK_FEED");
                if (feed != _feed)
                {
                    _feed = feed;
                    _position = 0;
                }

                if (string.IsNullOrEmpty(feed) || !File.Exists(feed)) continue;
                string text;
                using (var stream = new FileStream(feed, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    if (stream.Length < _position) _position = 0;
                    stream.Position = _position;
                    text = new StreamReader(stream).ReadToEnd();
                }

                var end = text.LastIndexOf('\n') + 1;
                _position += end;
                foreach (var line in text.Substring(0, end).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
                {
                    Raise(line);
                }
            }
        }

        private void Raise(string line)
        {
            var parts = line.Split(new[] { ' ' }, 2);
            if (parts.Length < 2 || !Enum.TryParse(parts[1].Replace('+', ','), true, out Keys keys)) return;
            var args = new KeyEventArgs(keys);
            // Handled is never read here, unlike the library, where setting it swallows the key.
            if (parts[0] == "down") KeyDown?.Invoke(this, args);
            else if (parts[0] == "up") KeyUp?.Invoke(this, args);
        }
    }
}
