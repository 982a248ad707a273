/*
 * Static registry that maps each method name to one shared operation instance.
 */
using System.Collections.Generic;

namespace HardwareInfo.Business.Protocols
{
    class OperationCollection
    {
        public static readonly Dictionary<string, OperationBase> OperationDictionary;
        static OperationCollection()
        {
            OperationDictionary = new Dictionary<string, OperationBase>();
            OperationDictionary.Add("GetList", new GetListOperation());
            OperationDictionary.Add("ShowPanel", new ShowPanelOperation());
        }

        public static OperationBase FindOperation(string method)
        {
            // Unknown names return null rather than throwing, so callers must check for it; a null
            // name throws from the dictionary.
            OperationBase op; OperationDictionary.TryGetValue(method, out op);
            return op;
        }
    }
}
