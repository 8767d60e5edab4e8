using Xunit;
using Reader = RFID_MF_800U.MF_800U;

// The native stand-ins keep one reader's state per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MF800U.Tests
{
    public class RfidMf800UTests
    {
        [Fact]
        public void HexConversions()
        {
            Assert.Equal("0AFF12", Reader.ToHexString(Reader.ToDigitsBytes("0AFF12")));
            Assert.Equal(new byte[] { 0xAB, 0xC0 }, Reader.ToDigitsBytes("ABC"));
            Assert.Equal(new byte[] { 0xAB, 0xCD }, Reader.ToDigitsBytes("abcd"));
            Assert.Equal(new byte[] { 0x01 }, Reader.ToDigitsBytes("G1"));
            Assert.Equal(15, Reader.GetHexBitsValue((byte)'f'));
            Assert.Equal(0, Reader.GetHexBitsValue((byte)'g'));
        }
    }
}
