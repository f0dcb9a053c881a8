/*
 * Checks Pomelo.Protobuf's varint and zigzag decoding.
 */
using Pomelo.Protobuf;
using Xunit;

namespace Shearing.Tests
{
    // The protocol's message ids are varints read by Pomelo.Protobuf.Decoder.
    public class DecoderTests
    {
        [Fact]
        public void ReadsMultiByteVarintAtOffsetAndItsLength()
        {
            // 0xAC 0x02 is 0x2C + (0x02 << 7) = 44 + 256 = 300 over two bytes; 0x09 has no high
            // bit, so it stands alone.
            byte[] bytes = { 0x09, 0xAC, 0x02, 0x05 };
            int length;
            Assert.Equal(300u, Decoder.decodeUInt32(1, bytes, out length));
            Assert.Equal(2, length);
            Assert.Equal(9u, Decoder.decodeUInt32(0, bytes, out length));
            Assert.Equal(1, length);
        }

        [Fact]
        public void ZigzagOddValuesAreNegative()
        {
            // Zigzag: 3 gives -(3 + 1) / 2 = -2, and 4 gives 4 / 2 = 2.
            Assert.Equal(-2, Decoder.decodeSInt32(new byte[] { 3 }));
            Assert.Equal(2, Decoder.decodeSInt32(new byte[] { 4 }));
        }
    }
}
