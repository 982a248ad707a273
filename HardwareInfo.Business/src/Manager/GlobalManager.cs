/*
 * Holds a lock-protected list of connected smart pen receivers keyed by tag. Adding ignores a tag
 * already present, removing drops every entry with the tag, and GetHidList serializes the list
 * under the same lock. Sp05ReceiverMonitor adds and removes entries as it connects and
 * disconnects.
 */
using System.Collections.Generic;
using HardwareInfo.Utils;

namespace HardwareInfo.Business.Manager
{
    /// <summary>
    /// 当前接入的智能笔接收器
    /// </summary>
    public static class GlobalManager
    {
        private static readonly List<SmartPenReceiver> SmartPenReceivers = new List<SmartPenReceiver>();

        public static void AddSmartPenReceiverByTag(string tag, string pidVid)
        {
            lock (SmartPenReceivers)
            {
                // A duplicate tag is ignored, so the pidVid from the first add is kept.
                if (SmartPenReceivers.Exists(r => r.Id == tag))
                {
                    return;
                }

                SmartPenReceivers.Add(new SmartPenReceiver { Id = tag, PidVid = pidVid, Description = tag });
            }
        }

        public static void RemoveSmartPenReceiverByTag(string tag)
        {
            lock (SmartPenReceivers)
            {
                SmartPenReceivers.RemoveAll(r => r.Id == tag);
            }
        }

        /// <summary>
        /// 返回 ("OK", 接收器列表的 JSON)
        /// </summary>
        public static (string, string) GetHidList()
        {
            lock (SmartPenReceivers)
            {
                // The JSON is built inside the lock so it cannot reflect a half-finished add or
                // remove.
                return ("OK", SmartPenReceivers.ToJson());
            }
        }
    }
}
