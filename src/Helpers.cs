/*
 * Turns a Kinect depth frame into a Bgr32 pixel buffer for the window's depth image, painting each
 * pixel blue, green or red by distance band.
 */
using Microsoft.Kinect;

namespace Zalratec.Kinect.TestSuite
{
    public static class Helpers
    {
        public static byte[] GenerateColoredBytes(DepthImageFrame depthFrame)
        {
            short[] rawDepthData = new short[depthFrame.PixelDataLength];
            depthFrame.CopyPixelDataTo(rawDepthData);

            // Four bytes per depth pixel, ordered blue, green, red, unused; the fourth byte is
            // never written and stays zero, which Bgr32 ignores.
            byte[] pixels = new byte[depthFrame.Height * depthFrame.Width * 4];

            // Draw Distances
            for (int i16 = 0, i32 = 0; i16 < rawDepthData.Length && i32 < pixels.Length; i16++, i32 += 4)
            {
                int realDepth = rawDepthData[i16];
                
                // Drops the low three bits, which hold the player index in Kinect SDK depth data,
                // leaving millimetres; raw 7200 gives 900, still blue.
                int distance = realDepth >> 3;

                // Blue within 90 CM
                if (distance <= 900)
                {
                    // Blue
                    pixels[i32 + 0] = 255;
                    pixels[i32 + 1] = 0;
                    pixels[i32 + 2] = 0;
                }

                // Green between 90 and 200
                else if (distance > 900 && distance <= 2000)
                {
                    // Green
                    pixels[i32 + 0] = 0;
                    pixels[i32 + 1] = 255;
                    pixels[i32 + 2] = 0;
                }

                else if (distance > 2000)
                {
                    // Red
                    pixels[i32 + 0] = 0;
                    pixels[i32 + 1] = 0;
                    pixels[i32 + 2] = 255;
                }
            }

            return pixels;
        }
    }
}
