/*
 * Holds one notice pushed by the MDA server: a service name, an event name and an argument object.
 * Json.NET fills these through the marked constructor, and both names must be non-null.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace SOLLEVO.MDA.Communication.MdaMessage
{
    [DataContract]
    public class MdaJsonNotify
    {
        [JsonConstructor]
        public MdaJsonNotify([NotNull] string serviceName, [NotNull] string eventName, [CanBeNull] object eventArg = null)
        {
            ServiceName = serviceName ?? throw new ArgumentNullException(nameof(serviceName));
            EventName = eventName ?? throw new ArgumentNullException(nameof(eventName));
            // A missing argument is stored as a bare object, so Argument is never null.
            Argument = eventArg ?? new object();
        }

        [DataMember(Name = nameof(ServiceName))]
        public string ServiceName { get; }

        [DataMember(Name = nameof(EventName))]
        public string EventName { get; }

        [DataMember(Name = "EventArg")]
        public object Argument { get; }

        public TValue GetValue<TValue>()
        {
            // This is a plain cast, so TValue must match the runtime type Json.NET produced for
            // the argument, or InvalidCastException is thrown.
            return (TValue) Argument;
        }
    }
}
