using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Kinect;

using Zalratec.Kinect.Toolkit.GestureEngine;

namespace Zalratec.Kinect.Toolkit
{
    /// <summary>
    /// Connects to the first Kinect, enables and starts its streams, counts its frame rate and
    /// recognises gestures. Both events are raised on the thread that delivers the sensor's frames.
    /// </summary>
    public class KinectToolkit
    {
        public delegate void AllFramesReadyEventHandler(object sender, AllFramesReadyEventArgs e);
        public delegate void GestureEventHandler<T>(object sender, T e);

        /// <summary>
        /// Raised for each of the sensor's frame sets, once FrameRate and the gestures are updated.
        /// </summary>
        public event AllFramesReadyEventHandler AllFramesReady;

        /// <summary>
        /// Raised once for each gesture recognised in a frame.
        /// </summary>
        public event GestureEventHandler<GestureEventArgs> GestureRecognised;

        private Skeleton[] skeletonData;

        /// <summary>
        /// Timestamp of the frame that began the second being counted, and the frames counted in it.
        /// </summary>
        private long secondStart = -1;
        private int secondFrames;

        /// <summary>
        /// Throws InvalidOperationException when no Kinect is connected. With enableGestures false,
        /// Gestures stays empty and nothing is recognised.
        /// </summary>
        public KinectToolkit(bool enableGestures)
        {
            foreach (KinectSensor kinect in KinectSensor.KinectSensors)
            {
                if (kinect.Status == KinectStatus.Connected)
                {
                    Current = kinect;
                    break;
                }
            }

            if (Current == null)
                throw new InvalidOperationException("No Kinect is connected.");

            Gestures = enableGestures ? Gesture.Load(GesturePath) : new List<Gesture>();
            skeletonData = new Skeleton[Current.SkeletonStream.FrameSkeletonArrayLength];

            Current.ColorStream.Enable();
            Current.DepthStream.Enable();
            Current.SkeletonStream.Enable();

            Current.AllFramesReady += new EventHandler<AllFramesReadyEventArgs>(Current_AllFramesReady);
            Current.Start();
        }

        public KinectSensor Current { get; private set; }

        /// <summary>
        /// The folder Gestures beside the program.
        /// </summary>
        public string GesturePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Gestures"); }
        }

        public List<Gesture> Gestures { get; private set; }

        public int ElevationAngle
        {
            get { return Current.ElevationAngle; }
            set { Current.ElevationAngle = value; }
        }

        public bool NearMode
        {
            get { return Current.DepthStream.Range == DepthRange.Near; }
            set { Current.DepthStream.Range = value ? DepthRange.Near : DepthRange.Default; }
        }

        public bool CollectFrameRate { get; set; }

        /// <summary>
        /// Frames that came in the last whole second, by the skeleton frames' Timestamp; 0 until a
        /// first second has passed.
        /// </summary>
        public int FrameRate { get; private set; }

        private void Current_AllFramesReady(object sender, AllFramesReadyEventArgs e)
        {
            using (SkeletonFrame skeletonFrame = e.OpenSkeletonFrame())
            {
                if (skeletonFrame != null)
                {
                    if (CollectFrameRate)
                        CountFrame(skeletonFrame.Timestamp);

                    RecogniseGestures(skeletonFrame);
                }
            }

            if (AllFramesReady != null)
                AllFramesReady(this, e);
        }

        private void CountFrame(long timestamp)
        {
            if (secondStart < 0)
                secondStart = timestamp;

            if (timestamp - secondStart >= 1000)
            {
                FrameRate = secondFrames;
                secondFrames = 0;
                secondStart = timestamp;
            }

            secondFrames++;
        }

        private void RecogniseGestures(SkeletonFrame skeletonFrame)
        {
            skeletonFrame.CopySkeletonDataTo(skeletonData);

            for (int slot = 0; slot < skeletonData.Length; slot++)
            {
                Skeleton skeleton = skeletonData[slot];
                if (skeleton.TrackingState != SkeletonTrackingState.Tracked)
                    continue;

                foreach (Gesture gesture in Gestures)
                {
                    if (gesture.Check(skeleton, skeletonFrame.Timestamp) && GestureRecognised != null)
                        GestureRecognised(this, new GestureEventArgs(gesture.Name, slot + 1, skeleton.TrackingId));
                }
            }
        }
    }
}
