/*
 * Describes one smart-pen receiver by an id, a PidVid string and a description, each under a
 * lowercase serialized name.
 */
using System.Runtime.Serialization;

namespace HardwareInfo.Business
{
    public class SmartPenReceiver
    {
        [DataMember(Name = "id")] public string Id { get; set; }

        [DataMember(Name = "pidVid")] public string PidVid { get; set; }

        [DataMember(Name = "description")] public string Description { get; set; }
    }
}
