/*
 * Represents one command-line argument as an entry in a shared list. It keeps its own index so it
 * can step forward to the arguments that follow it. Take and Take(count) read the values after a
 * flag, and an implicit conversion gives the argument's text.
 */
namespace HardwareInfo.Api.Interface
{
    using System.Collections.Generic;
    using System.Linq;

    public class StartArgs
    {
        private readonly int _index;
        private readonly string _argumentText;
        private readonly List<StartArgs> _arguments;

        public StartArgs(List<StartArgs> args, int index, string argument)
        {
            this._index = index;
            this._arguments = args;
            this._argumentText = argument;
        }

        /// <summary>
        /// Null for the last entry: index 2 in a list of 3 gives 2 &gt;= 2, so the result is null.
        /// </summary>
        public StartArgs Next => this._index >= (this._arguments.Count - 1) ? null : this._arguments[this._index + 1];

        public StartArgs Take()
        {
            return this.Next;
        }

        public StartArgs[] Take(int count)
        {
            var args = new List<StartArgs>();
            var current = this;

            // Stops early at the end of the list, so fewer than count items can be returned.
            for (var i = 0; i < count; i++)
            {
                var arg = current.Next;

                if (arg == null)
                {
                    break;
                }

                args.Add(arg);
                current = arg;
            }

            return args.ToArray();
        }

        public override string ToString()
        {
            return _argumentText;
        }

        #region Operator

        public static implicit operator string(StartArgs argument)
        {
            // A null argument converts to an empty string rather than to null.
            return argument?._argumentText ?? string.Empty;
        }

        #endregion Operator
    }
}
