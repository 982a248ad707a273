/*
 * Bundles a packet id, a device name and raw bytes into one value.
 */
namespace HardwareInfo.Business.Implement.Voice
{
    internal struct RecordData
    {
        public int PacketId;

        public string DeviceName;

        public byte[] Data;
    }
}
