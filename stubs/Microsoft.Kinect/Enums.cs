// Stand-in for the Kinect for Windows SDK v1.8 (Microsoft.Kinect), which needs the device these
// machines lack: only the enums the project uses, in the SDK's order.
namespace Microsoft.Kinect
{
    public enum KinectStatus
    {
        Disconnected,
        Connected
    }

    public enum DepthRange
    {
        Default,
        Near
    }

    public enum JointType
    {
        HipCenter, Spine, ShoulderCenter, Head,
        ShoulderLeft, ElbowLeft, WristLeft, HandLeft,
        ShoulderRight, ElbowRight, WristRight, HandRight,
        HipLeft, KneeLeft, AnkleLeft, FootLeft,
        HipRight, KneeRight, AnkleRight, FootRight
    }

    public enum JointTrackingState
    {
        NotTracked,
        Inferred,
        Tracked
    }

    public enum SkeletonTrackingState
    {
        NotTracked,
        PositionOnly,
        Tracked
    }
}
