using Microsoft.Kinect;

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalratec.Kinect.Tests
{
    /// <summary>
    /// Hands the stand-in's one sensor frames of made-up skeletons.
    /// </summary>
    internal static class Frames
    {
        public static KinectSensor Sensor
        {
            get { return KinectSensor.KinectSensors[0]; }
        }

        /// <summary>
        /// A skeleton with its shoulders at X ±0.2, Y 0.4, its head at Y 0.6 and its right hand
        /// where given.
        /// </summary>
        public static Skeleton Person(int trackingId, SkeletonTrackingState state, float handRightX, float handRightY)
        {
            Skeleton skeleton = new Skeleton();
            skeleton.TrackingId = trackingId;
            skeleton.TrackingState = state;
            Place(skeleton, JointType.ShoulderLeft, -0.2f, 0.4f);
            Place(skeleton, JointType.ShoulderRight, 0.2f, 0.4f);
            Place(skeleton, JointType.Head, 0f, 0.6f);
            Place(skeleton, JointType.HandRight, handRightX, handRightY);
            return skeleton;
        }

        /// <summary>
        /// Raises one frame set whose skeleton array holds the skeleton in the 1-based slot.
        /// </summary>
        public static void Raise(long timestamp, int slot, Skeleton skeleton, ColorImageFrame colorFrame = null)
        {
            Skeleton[] skeletons = new Skeleton[Sensor.SkeletonStream.FrameSkeletonArrayLength];
            for (int i = 0; i < skeletons.Length; i++)
                skeletons[i] = i == slot - 1 ? skeleton : new Skeleton();

            Sensor.RaiseAllFramesReady(colorFrame, null, new SkeletonFrame(timestamp, skeletons));
        }

        private static void Place(Skeleton skeleton, JointType jointType, float x, float y)
        {
            Joint joint = skeleton.Joints[jointType];
            joint.Position = new SkeletonPoint { X = x, Y = y, Z = 2f };
            joint.TrackingState = JointTrackingState.Tracked;
            skeleton.Joints[jointType] = joint;
        }
    }
}
