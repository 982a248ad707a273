/*
 * Holds command-line arguments as a list of StartArgs, one per argument in order, and looks them
 * up by exact string match.
 */
using HardwareInfo.Api.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HardwareInfo.Utils
{
    public class StartArgsParser : IStartArgsParser
    {
        private readonly List<StartArgs> _args;

        /// <summary>
        /// Environment.GetCommandLineArgs puts the program path first, so index 0 holds the
        /// executable, not a user argument.
        /// </summary>
        public StartArgsParser()
        {
            var args = Environment.GetCommandLineArgs();
            _args = new List<StartArgs>();
            for (var i = 0; i < args.Length; i++)
            {
                _args.Add(new StartArgs(_args, i, args[i]));
            }
        }

        public StartArgsParser(string[] args)
        {
            _args = new List<StartArgs>();
            for (var i = 0; i < args.Length; i++)
            {
                _args.Add(new StartArgs(_args, i, args[i]));
            }
        }

        private static StartArgsParser _instance;

        /// <summary>
        /// Has and Get ignore this instance's list. They answer from a shared instance, built once
        /// on the first call, from the process command line.
        /// </summary>
        public bool Has(string argumentName)
        {
            if (_instance == null)
            {
                _instance = new StartArgsParser();
            }
            return _instance.HasInner(argumentName);
        }

        public StartArgs Get(string argumentName)
        {
            if (_instance == null)
            {
                _instance = new StartArgsParser();
            }
            return _instance.GetInner(argumentName);
        }

        public bool HasInner(string argumentName)
        {
            // Compares each entry through its conversion to string. GetInner returns the first
            // match, or null when none matches.
            return _args.Count(p => (string)p == argumentName) > 0;
        }

        public StartArgs GetInner(string argumentName)
        {
            return _args.FirstOrDefault(p => (string)p == argumentName);
        }
    }
}
