/*
 * Checks that HWPropertyKeys.ConstantFound accepts a key constant's value and a known key text,
 * and rejects other text and null.
 */
using IXVEVO.Vision.HW.Cntrl;

using Xunit;

namespace HwCntlLib.Tests
{
    public class PropertyKeysTests
    {
        [Fact]
        public void ConstantFoundTellsKeysFromOtherTexts()
        {
            Assert.True(HWPropertyKeys.ConstantFound(HWPropertyKeys.DEVICE_DESC));
            Assert.True(HWPropertyKeys.ConstantFound("IODirection"));
            Assert.False(HWPropertyKeys.ConstantFound("NotAKey"));
            Assert.False(HWPropertyKeys.ConstantFound(null));
        }
    }
}
