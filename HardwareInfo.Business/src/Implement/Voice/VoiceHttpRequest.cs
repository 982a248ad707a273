/*
 * Request body for one speech packet. GetRequestData builds it as a fixed-order binary record:
 * BitConverter writes the header fields in machine byte order, followed by the audio bytes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Cvte.Net.Http;

namespace HardwareInfo.Business.Implement.Voice
{
  [Request("", RequestMethods.Post)]
  [DataContract]
  internal class VoiceHttpRequest : HttpRequest
  {
    [DataMember(Name = "product_id")]
    public int ProductId => 2097153;

    [DataMember(Name = "user_id")]
    public byte[] UserId { get; set; }

    [DataMember(Name = "language")]
    public int Language => 3001;

    [DataMember(Name = "encoding")]
    public int Encoding { get; set; } = 5001;

    [DataMember(Name = "packet_id")]
    public int PackageId { get; set; } = -1;

    [DataMember(Name = "encryption")]
    public short Encryption => 0;

    [DataMember(Name = "enc_ex")]
    public short EncEx => 0;

    [DataMember(Name = "time_stamp")]
    public int TimeStamp { get; set; }

    [DataMember(Name = "length")]
    public int Length { get; set; }

    [DataMember(Name = "channel")]
    public int Channel => 1;

    [DataMember(Name = "reserved")]
    public byte[] Reserved => new byte[32];

    [DataMember(Name = "data")]
    public byte[] Data { get; set; }

    public override byte[] GetRequestData()
    {
      // The field order and widths make up the wire format: seven 4-byte ints, two 2-byte shorts
      // and 32 reserved bytes form 64 header bytes plus UserId. A 32-byte UserId with 500 audio
      // bytes gives 596 bytes. UserId and Data must be non-null for AddRange.
      var byteList = new List<byte>();
      byteList.AddRange(BitConverter.GetBytes(ProductId));
      byteList.AddRange(UserId);
      byteList.AddRange(BitConverter.GetBytes(Language));
      byteList.AddRange(BitConverter.GetBytes(Encoding));
      byteList.AddRange(BitConverter.GetBytes(PackageId));
      byteList.AddRange(BitConverter.GetBytes(Encryption));
      byteList.AddRange(BitConverter.GetBytes(EncEx));
      byteList.AddRange(BitConverter.GetBytes(TimeStamp));
      byteList.AddRange(BitConverter.GetBytes(Length));
      byteList.AddRange(BitConverter.GetBytes(Channel));
      byteList.AddRange(Reserved);
      byteList.AddRange(Data);
      return byteList.ToArray();
    }
  }
}
