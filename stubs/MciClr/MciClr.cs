// Stand-in for the native MciClr configuration module reader. A module is a plain file of
// "key=value" lines named after the module in the folder named by STUB_MCI_FOLDER; resources are
// files named by their id in its "res" subfolder. Observers are polled and hear "key=value" when
// a key's value changes in the module file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace MciClr
{
    public delegate void CallbackMci(string msg);

    public class ModuleLoader
    {
        internal static string Folder => Environment.GetEnvironmentVariable("STUB_MCI_FOLDER") ?? string.Empty;

        public bool Contains(string name) => File.Exists(Path.Combine(Folder, name));

        public ModuleReader LoadModule(string name)
        {
            if (!Contains(name)) throw new FileNotFoundException($"module {name} not found", Path.Combine(Folder, name));
            return new ModuleReader(Path.Combine(Folder, name));
        }
    }

    public class ModuleReader
    {
        private readonly string _file;
        private readonly Dictionary<string, CallbackMci> _observers = new Dictionary<string, CallbackMci>();
        private Dictionary<string, string> _lastValues;
        private Timer _timer;

        public ModuleReader(string file)
        {
            _file = file;
        }

        public bool Contains(string key) => Read().ContainsKey(key);

        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue, (string s, out bool v) => bool.TryParse(s, out v));

        public int GetInteger(string key, int defaultValue) => Get(key, defaultValue, (string s, out int v) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v));

        public long GetLong(string key, long defaultValue) => Get(key, defaultValue, (string s, out long v) => long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v));

        public float GetFloat(string key, float defaultValue) => Get(key, defaultValue, (string s, out float v) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v));

        public double GetDouble(string key, double defaultValue) => Get(key, defaultValue, (string s, out double v) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v));

        public string GetString(string key, string defaultValue) => Read().TryGetValue(key, out var value) ? value : defaultValue;

        public void Observe(List<string> keys, CallbackMci callback)
        {
            foreach (var key in keys) Observe(key, callback);
        }

        public void Observe(string key, CallbackMci callback)
        {
            lock (_observers)
            {
                _observers[key] = callback;
                if (_timer != null) return;
                _lastValues = Read();
                _timer = new Timer(_ => Poll(), null, 100, 100);
            }
        }

        public void UnObserve(List<string> keys)
        {
            foreach (var key in keys) UnObserve(key);
        }

        public void UnObserve(string key)
        {
            lock (_observers)
            {
                _observers.Remove(key);
                if (_observers.Count > 0 || _timer == null) return;
                _timer.Dispose();
                _timer = null;
            }
        }

        public string GetResById(string uuid)
        {
            var file = Path.Combine(ModuleLoader.Folder, "res", uuid);
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        private delegate bool TryParse<T>(string text, out T value);

        private T Get<T>(string key, T defaultValue, TryParse<T> parse)
        {
            return Read().TryGetValue(key, out var text) && parse(text, out var value) ? value : defaultValue;
        }

        private Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(_file)) return values;
            foreach (var line in File.ReadAllLines(_file))
            {
                var split = line.IndexOf('=');
                if (split > 0) values[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
            }

            return values;
        }

        private void Poll()
        {
            var values = Read();
            List<KeyValuePair<string, CallbackMci>> changed;
            lock (_observers)
            {
                changed = _observers.Where(o => values.TryGetValue(o.Key, out var v) != _lastValues.TryGetValue(o.Key, out var old) || v != old).ToList();
                _lastValues = values;
            }

            foreach (var observer in changed)
            {
                values.TryGetValue(observer.Key, out var value);
                observer.Value(observer.Key + "=" + value);
            }
        }
    }
}
