// Stand-in for the Kinect for Windows SDK v1.8 (Microsoft.Kinect): the frames of one AllFramesReady.
// In the SDK only the device makes them; here they take their data, so that tests and anyone without
// a Kinect can hand them to KinectSensor.RaiseAllFramesReady.
using System;

namespace Microsoft.Kinect
{
    /// <summary>
    /// A frame of pixels, Width by Height.
    /// </summary>
    public abstract class ImageFrame<T> : IDisposable
    {
        private readonly T[] pixelData;

        protected ImageFrame(int width, int height, T[] pixelData)
        {
            Width = width;
            Height = height;
            this.pixelData = pixelData;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int PixelDataLength { get { return pixelData.Length; } }

        public void CopyPixelDataTo(T[] pixelData)
        {
            Array.Copy(this.pixelData, pixelData, this.pixelData.Length);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A Bgr32 colour frame: 4 bytes a pixel.
    /// </summary>
    public class ColorImageFrame : ImageFrame<byte>
    {
        public ColorImageFrame(int width, int height, byte[] pixelData) : base(width, height, pixelData)
        {
        }
    }

    /// <summary>
    /// A depth frame: each pixel holds millimetres shifted left by 3, the player index in the low bits.
    /// </summary>
    public class DepthImageFrame : ImageFrame<short>
    {
        public DepthImageFrame(int width, int height, short[] pixelData) : base(width, height, pixelData)
        {
        }
    }

    public class SkeletonFrame : IDisposable
    {
        private readonly Skeleton[] skeletons;

        /// <param name="timestamp">Milliseconds, as the sensor counts them.</param>
        public SkeletonFrame(long timestamp, Skeleton[] skeletons)
        {
            Timestamp = timestamp;
            this.skeletons = skeletons;
        }

        public long Timestamp { get; private set; }

        public void CopySkeletonDataTo(Skeleton[] skeletonData)
        {
            Array.Copy(skeletons, skeletonData, Math.Min(skeletons.Length, skeletonData.Length));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Each Open method gives its frame, or null where that stream was not enabled.
    /// </summary>
    public class AllFramesReadyEventArgs : EventArgs
    {
        private readonly ColorImageFrame colorFrame;
        private readonly DepthImageFrame depthFrame;
        private readonly SkeletonFrame skeletonFrame;

        internal AllFramesReadyEventArgs(ColorImageFrame colorFrame, DepthImageFrame depthFrame, SkeletonFrame skeletonFrame)
        {
            this.colorFrame = colorFrame;
            this.depthFrame = depthFrame;
            this.skeletonFrame = skeletonFrame;
        }

        public ColorImageFrame OpenColorImageFrame()
        {
            return colorFrame;
        }

        public DepthImageFrame OpenDepthImageFrame()
        {
            return depthFrame;
        }

        public SkeletonFrame OpenSkeletonFrame()
        {
            return skeletonFrame;
        }
    }
}
