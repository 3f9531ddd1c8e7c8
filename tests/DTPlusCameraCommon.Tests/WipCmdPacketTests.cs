/*
 * Checks WipCmdPacket's layout: a 7-byte header holds command 0x0138 in two big-endian bytes and
 * payload length 300 (0x012C) in four, followed by the payload, 307 bytes in all.
 */
using System.Linq;
using System.Text;
using DTPlusCameraCommon.Command;
using Xunit;

namespace DTPlusCameraCommon.Tests
{
    public class WipCmdPacketTests
    {
        [Fact]
        public void HeaderCarriesCommandNumberAndPayloadLength()
        {
            byte[] payload = Encoding.UTF8.GetBytes(new string('a', 300));

            byte[] packet = new WipCmdPacket(payload, (short)payload.Length, 0x0138).GetPacket();

            Assert.Equal(307, packet.Length);
            Assert.Equal(new byte[] { 0x01, 0x38, 0x00, 0x00, 0x00, 0x01, 0x2C }, packet.Take(7).ToArray());
            Assert.Equal((byte)'a', packet[7]);
        }
    }
}
