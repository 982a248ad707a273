/*
 * Declares a device-connection contract: connect with a vid, pid and device id, disconnect and
 * send, with pairing flags plus pairing-success and connected events.
 */
using System;
namespace HardwareInfo.Api.Interface
{
    public interface ISp05Monitor
    {
        bool IsPairing { get; set; }
        bool IsFirstConnect { get; set; }

        event EventHandler<byte> PairSuccess;

        event EventHandler Connected;

        void ConnectSp(ushort vid, ushort pid, string deviceId);

        void DisConnectSp();

        void SendSp();
    }
}
