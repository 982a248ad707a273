/*
 * Holds the logger for the library's internal messages. It is a console logger by default until
 * SetLogger replaces it.
 */
using System;
using JetBrains.Annotations;
using Cvte.IO;

namespace SOLLEVO.MDA.Communication.Utils
{
    internal class InternalLog
    {
        static InternalLog()
        {
            Logger = new Logger(new LogInitInfo {IsUseConsoleLog = true});
        }

        public static Logger Logger { get; private set; }

        public static void SetLogger([NotNull] Logger logger)
        {
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }
    }
}
