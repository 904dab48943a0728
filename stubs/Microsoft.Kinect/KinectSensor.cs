// Stand-in for the Kinect for Windows SDK v1.8 (Microsoft.Kinect) and its sensor, a device these
// machines lack. There is one sensor, always connected; it makes no frames of its own:
// RaiseAllFramesReady hands it the frames that a Kinect would deliver.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Kinect
{
    public class ColorImageStream
    {
        public bool IsEnabled { get; private set; }

        public void Enable()
        {
            IsEnabled = true;
        }
    }

    public class DepthImageStream
    {
        public bool IsEnabled { get; private set; }
        public DepthRange Range { get; set; }

        public void Enable()
        {
            IsEnabled = true;
        }
    }

    public class SkeletonStream
    {
        public bool IsEnabled { get; private set; }
        public int FrameSkeletonArrayLength { get { return 6; } }

        public void Enable()
        {
            IsEnabled = true;
        }
    }

    public class KinectSensor
    {
        private static readonly ReadOnlyCollection<KinectSensor> sensors =
            new ReadOnlyCollection<KinectSensor>(new KinectSensor[] { new KinectSensor() });

        private KinectSensor()
        {
            Status = KinectStatus.Connected;
            ColorStream = new ColorImageStream();
            DepthStream = new DepthImageStream();
            SkeletonStream = new SkeletonStream();
        }

        public static ReadOnlyCollection<KinectSensor> KinectSensors { get { return sensors; } }

        public KinectStatus Status { get; private set; }
        public ColorImageStream ColorStream { get; private set; }
        public DepthImageStream DepthStream { get; private set; }
        public SkeletonStream SkeletonStream { get; private set; }
        public int ElevationAngle { get; set; }
        public bool IsRunning { get; private set; }

        public event EventHandler<AllFramesReadyEventArgs> AllFramesReady;

        public void Start()
        {
            IsRunning = true;
        }

        /// <summary>
        /// The device's part: raises AllFramesReady on the caller's thread once the sensor is started,
        /// each frame left out where its stream is not enabled.
        /// </summary>
        public void RaiseAllFramesReady(ColorImageFrame colorFrame, DepthImageFrame depthFrame, SkeletonFrame skeletonFrame)
        {
            EventHandler<AllFramesReadyEventArgs> handler = AllFramesReady;
            if (!IsRunning || handler == null)
                return;

            handler(this, new AllFramesReadyEventArgs(
                ColorStream.IsEnabled ? colorFrame : null,
                DepthStream.IsEnabled ? depthFrame : null,
                SkeletonStream.IsEnabled ? skeletonFrame : null));
        }
    }
}
