using System;

namespace Zalratec.Kinect.Toolkit.GestureEngine
{
    /// <summary>
    /// One recognition of a gesture by one skeleton.
    /// </summary>
    public class GestureEventArgs : EventArgs
    {
        public GestureEventArgs(string gestureName, int playerID, int trackingID)
        {
            GestureName = gestureName;
            PlayerID = playerID;
            TrackingID = trackingID;
            UniqueId = Guid.NewGuid().ToString();
        }

        public string GestureName { get; private set; }

        /// <summary>
        /// The 1-based slot of the skeleton in the frame's skeleton array.
        /// </summary>
        public int PlayerID { get; private set; }

        public int TrackingID { get; private set; }
        public string UniqueId { get; private set; }
    }
}
