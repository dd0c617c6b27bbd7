/*
 * Checks the string encryption helpers and the byte helpers of the logger protocol directly,
 * without starting the App.
 */
using DT_171H.data;
using DT_171H.Protocal;
using Xunit;

namespace AppTests
{
    public class ProtocolTests
    {
        [Fact]
        public void DesEncryptsAndDecryptsAString()
        {
            // Non-ASCII text checks that the round trip keeps characters outside ASCII.
            string secret = ClassSecurity.DesEncrypt("Logger 17, 温度");
            Assert.NotEqual("Logger 17, 温度", secret);
            Assert.Equal("Logger 17, 温度", ClassSecurity.DesDecrypt(secret));
        }

        [Fact]
        public void HexTokensOfMoreThanOneByteAreSplitInPairs()
        {
            Assert.Equal(new byte[] { 0x3F, 0x03, 0x00, 0x01, 0x02, 0x04 }, dt171protocal.stringArrayTobyteArray("3F 03 00 01 0204".Split(' ')));
            // 0xFB2E read as a signed 16-bit value is 64302 - 65536 = -1234, so the first argument
            // is expected to be the low byte.
            Assert.Equal(-1234f, dt171protocal.getLowHighBitData(0x2E, 0xFB));
        }
    }
}
