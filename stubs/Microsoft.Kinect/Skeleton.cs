// Stand-in for the Kinect for Windows SDK v1.8 (Microsoft.Kinect): the skeleton types the project
// uses, filled by whoever hands the stand-in sensor its frames.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Kinect
{
    /// <summary>
    /// A point in skeleton space, in metres about the sensor.
    /// </summary>
    public struct SkeletonPoint
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }

    public struct Joint
    {
        public JointType JointType { get; set; }
        public SkeletonPoint Position { get; set; }
        public JointTrackingState TrackingState { get; set; }
    }

    /// <summary>
    /// One joint for each JointType, enumerated in JointType order.
    /// </summary>
    public class JointCollection : IEnumerable<Joint>
    {
        private readonly Joint[] joints;

        public JointCollection()
        {
            joints = new Joint[Enum.GetValues(typeof(JointType)).Length];
            for (int i = 0; i < joints.Length; i++)
                joints[i].JointType = (JointType)i;
        }

        public Joint this[JointType jointType]
        {
            get { return joints[(int)jointType]; }
            set { joints[(int)jointType] = value; }
        }

        public IEnumerator<Joint> GetEnumerator()
        {
            return ((IEnumerable<Joint>)joints).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A new skeleton holds all 20 joints, not tracked, at 0,0,0.
    /// </summary>
    public class Skeleton
    {
        public Skeleton()
        {
            Joints = new JointCollection();
        }

        public int TrackingId { get; set; }
        public SkeletonTrackingState TrackingState { get; set; }
        public JointCollection Joints { get; private set; }
    }
}
