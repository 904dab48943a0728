/*
 * Checks that a three-pixel depth frame at 900, 1500 and 2500 mm comes out as one pure blue, one
 * green and one red Bgr32 pixel.
 */
using Microsoft.Kinect;

using Xunit;

using Zalratec.Kinect.TestSuite;

namespace Zalratec.Kinect.Tests
{
    public class DepthViewTests
    {
        [Fact]
        public void GenerateColoredBytes_ColoursEachDistanceBand()
        {
            // Millimetres are shifted left by 3, because the depth frame's low bits hold the
            // player index.
            short[] depth = new short[] { 900 << 3, 1500 << 3, 2500 << 3 };

            byte[] pixels = Helpers.GenerateColoredBytes(new DepthImageFrame(3, 1, depth));

            Assert.Equal(new byte[] { 255, 0, 0, 0, 0, 255, 0, 0, 0, 0, 255, 0 }, pixels);
        }
    }
}
