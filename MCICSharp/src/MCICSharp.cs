/*
 * Wraps the MciClr module loader and reader in managed classes of the same names, forwarding each
 * call unchanged. A ModuleLoader is created first, and LoadModule hands back a ModuleReader around
 * the MciClr reader. Through that reader, values are read by key with a caller-supplied fallback,
 * and key changes are observed. Observation converts the CallbackMci delegate declared here into
 * MciClr.CallbackMci by closing over the caller's delegate.
 */
using System;
using System.Collections.Generic;

namespace MCICSharp
{
    public delegate void CallbackMci(string msg);

    public class ModuleLoader
    {
        private readonly MciClr.ModuleLoader _mci;

        public ModuleLoader()
        {
            _mci = new MciClr.ModuleLoader();
        }

        /// <summary>
        /// Each call builds a new wrapper around whatever reader MciClr returns; no wrapper is
        /// cached here.
        /// </summary>
        public ModuleReader LoadModule(string name)
        {
            return new ModuleReader(_mci.LoadModule(name));
        }


        public bool Contains(string name)
        {
            return _mci.Contains(name);
        }
    }

    public class ModuleReader
    {
        private readonly MciClr.ModuleReader _module;

        public ModuleReader(MciClr.ModuleReader module)
        {
            _module = module;
        }


        public bool Contains(string key)
        {
            return _module.Contains(key);
        }

        /// <summary>
        /// Every getter passes the default straight through, so MciClr alone decides when the
        /// fallback is returned.
        /// </summary>
        public bool GetBoolean(string key, bool defaultValue)
        {
            return _module.GetBoolean(key, defaultValue);
        }

        public int GetInteger(string key, int defaultValue)
        {
            return _module.GetInteger(key, defaultValue);
        }

        public long GetLong(string key, long defaultValue)
        {
            return _module.GetLong(key, defaultValue);
        }

        public float GetFloat(string key, float defaultValue)
        {
            return _module.GetFloat(key, defaultValue);
        }

        public double GetDouble(string key, double defaultValue)
        {
            return _module.GetDouble(key, defaultValue);
        }

        public string GetString(string key, string defaultValue)
        {
            return _module.GetString(key, defaultValue);
        }


        public void Observe(List<string> listKeys, CallbackMci callback)
        {
            // The lambda is needed because the two delegate types are distinct; a null callback is
            // accepted here, and incoming messages are then dropped.
            _module.Observe(listKeys, new MciClr.CallbackMci(msg => { callback?.Invoke(msg); }));
        }

        public void Observe(string key, CallbackMci callback)
        {
            _module.Observe(key, new MciClr.CallbackMci(msg => { callback.Invoke(msg); }));
        }

        public void UnObserver(List<string> listKeys)
        {
            _module.UnObserve(listKeys);
        }

        public void UnObserver(string key)
        {
            _module.UnObserve(key);
        }

        public string GetResById(string uuid)
        {
            return _module.GetResById(uuid);
        }
    }
}
