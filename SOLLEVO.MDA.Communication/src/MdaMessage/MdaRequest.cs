/*
 * Describes one call to a server-side method: service and method names, an argument list
 * serialized as Arguments, and a timeout. One constructor takes a list and is marked for Json.NET,
 * and the other wraps a single argument. Both leave ArgumentList non-null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace SOLLEVO.MDA.Communication.MdaMessage
{
    [DataContract]
    public class MdaRequest
    {
        [JsonConstructor]
        public MdaRequest([NotNull] string serviceName, [NotNull] string methodName, [CanBeNull] List<object> argumentList, uint timeout = 0)
        {
            ServiceName = serviceName ?? throw new ArgumentNullException(nameof(serviceName));
            MethodName = methodName ?? throw new ArgumentNullException(nameof(methodName));
            // A null list becomes an empty one.
            ArgumentList = argumentList ?? new List<object>();
            Timeout = timeout;
        }

        /// <summary>
        /// A call that passes only the two names binds here rather than to the list overload,
        /// because argumentList there has no default.
        /// </summary>
        public MdaRequest([NotNull] string serviceName, [NotNull] string methodName, [CanBeNull] object argument = null, uint timeout = 0)
        {
            ServiceName = serviceName ?? throw new ArgumentNullException(nameof(serviceName));
            MethodName = methodName ?? throw new ArgumentNullException(nameof(methodName));

            // argument 参数置空时，调用方法的表达式有一定概率会调用到这个构造函数
            // 将新生成没有任何元素的 List 作为传入的 ArgumentList，便可以跳过
            ArgumentList = new List<object>();
            // Example: new MdaRequest("S", "M", true) gives Arguments [true], and leaving the
            // argument out gives [].
            if (argument != null) ArgumentList.Add(argument);
            Timeout = timeout;
        }

        private List<object> _argumentList;

        [DataMember(Name = nameof(ServiceName))]
        public string ServiceName { get; }

        [DataMember(Name = nameof(MethodName))]
        public string MethodName { get; }

        [DataMember(Name = "Arguments")]
        public List<object> ArgumentList
        {
            get => _argumentList;
            // The setter swaps null for an empty list, so ArgumentList is never null after
            // construction or assignment.
            set => _argumentList = value ?? new List<object>();
        }

        [DataMember(Name = nameof(Timeout))]
        public uint Timeout { get; }
    }
}
