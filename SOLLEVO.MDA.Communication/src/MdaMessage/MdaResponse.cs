/*
 * Holds a server reply: an integer return code, a message and a return value. The MdaReturnCode
 * overload casts the enum to its number, so Ok becomes 200.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace SOLLEVO.MDA.Communication.MdaMessage
{
    [DataContract]
    public class MdaResponse
    {
        public MdaResponse(MdaReturnCode mdaReturnCode, [NotNull] string message, [CanBeNull] object returnValue = null)
            : this((int)mdaReturnCode, message, returnValue)
        {
        }

        [JsonConstructor]
        public MdaResponse(int returnCode, [NotNull] string message, [CanBeNull] object returnValue = null)
        {
            ReturnCode = returnCode;
            Message = message ?? throw new ArgumentNullException(nameof(message));
            // The value goes through the setter, so a null return value is stored as a bare object
            // rather than null.
            ReturnValue = returnValue;
        }

        private object _returnValue;

        [DataMember(Name = nameof(ReturnCode))]
        public int ReturnCode { get; }

        [DataMember(Name = nameof(Message))]
        public string Message { get; }

        [DataMember(Name = nameof(ReturnValue))]
        public object ReturnValue
        {
            get => _returnValue;
            // Both the constructor and deserialization pass through here.
            set => _returnValue = value ?? new object();
        }
    }
}
