/*
 * Holds one skeleton joint's name, tracking state, player slot and position for a joint list row.
 */
using System;

namespace Zalratec.Kinect.TestSuite
{
    public class JointItem
    {
        public String Name { get; set; }
        public String State { get; set; }

        public int Player { get; set; }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }
}
