/*
 * Pairs a long and a short version string under data-contract names. Both are required, and a null
 * for either throws ArgumentNullException in the constructor.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace SOLLEVO.MDA.Communication.Utils
{
    [DataContract]
    public class MachineVersion
    {
        public MachineVersion([NotNull] string longVersion, [NotNull] string shortVersion)
        {
            LongVersion = longVersion ?? throw new ArgumentNullException(nameof(longVersion));
            ShortVersion = shortVersion ?? throw new ArgumentNullException(nameof(shortVersion));
        }

        [DataMember(Name = nameof(LongVersion))]
        public string LongVersion { get; }

        [DataMember(Name = nameof(ShortVersion))]
        public string ShortVersion { get; }
    }
}
