using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Microsoft.Kinect;

namespace Zalratec.Kinect.Toolkit.GestureEngine
{
    /// <summary>
    /// A gesture read from one XML file of the gesture folder: steps that must hold one after
    /// another, each within StepTimeout ms of the one before.
    /// </summary>
    public class Gesture
    {
        /// <summary>
        /// The next step due and the time it last advanced, for each skeleton by TrackingId.
        /// </summary>
        private readonly Dictionary<int, int> nextSteps = new Dictionary<int, int>();
        private readonly Dictionary<int, long> lastAdvanced = new Dictionary<int, long>();

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Milliseconds allowed between two steps.
        /// </summary>
        [XmlAttribute]
        public int StepTimeout { get; set; }

        [XmlElement("Step")]
        public List<GestureStep> Steps { get; set; }

        /// <summary>
        /// Reads every *.xml of the folder, in name order.
        /// </summary>
        public static List<Gesture> Load(string folder)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Gesture));
            List<Gesture> gestures = new List<Gesture>();
            string[] files = Directory.GetFiles(folder, "*.xml");
            Array.Sort(files);

            foreach (string file in files)
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    gestures.Add((Gesture)serializer.Deserialize(stream));
                }
            }

            return gestures;
        }

        /// <summary>
        /// Checks the skeleton's next step due at the frame's timestamp; true when that was the last
        /// step, and the gesture then starts over at the first step.
        /// </summary>
        public bool Check(Skeleton skeleton, long timestamp)
        {
            int step;
            nextSteps.TryGetValue(skeleton.TrackingId, out step);

            if (step > 0 && timestamp - lastAdvanced[skeleton.TrackingId] > StepTimeout)
                step = 0;

            bool recognised = false;
            if (Steps[step].Holds(skeleton))
            {
                step++;
                lastAdvanced[skeleton.TrackingId] = timestamp;

                if (step == Steps.Count)
                {
                    step = 0;
                    recognised = true;
                }
            }

            nextSteps[skeleton.TrackingId] = step;
            return recognised;
        }
    }

    public class GestureStep
    {
        [XmlElement("Condition")]
        public List<GestureCondition> Conditions { get; set; }

        public bool Holds(Skeleton skeleton)
        {
            foreach (GestureCondition condition in Conditions)
            {
                if (!condition.Holds(skeleton))
                    return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Holds when Min ≤ position of Joint − position of RelativeTo, on Axis, ≤ Max; an absent bound
    /// does not limit.
    /// </summary>
    public class GestureCondition
    {
        public GestureCondition()
        {
            Min = float.NegativeInfinity;
            Max = float.PositiveInfinity;
        }

        [XmlAttribute]
        public JointType Joint { get; set; }

        [XmlAttribute]
        public JointType RelativeTo { get; set; }

        [XmlAttribute]
        public Tools.Axis Axis { get; set; }

        /// <summary>
        /// Metres.
        /// </summary>
        [XmlAttribute]
        public float Min { get; set; }

        /// <summary>
        /// Metres.
        /// </summary>
        [XmlAttribute]
        public float Max { get; set; }

        public bool Holds(Skeleton skeleton)
        {
            SkeletonPoint joint = skeleton.Joints[Joint].Position;
            SkeletonPoint relativeTo = skeleton.Joints[RelativeTo].Position;
            float distance = Axis == Tools.Axis.X ? joint.X - relativeTo.X : joint.Y - relativeTo.Y;

            return Min <= distance && distance <= Max;
        }
    }
}
