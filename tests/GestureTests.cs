/*
 * Feeds made-up skeleton frames to the shared sensor and checks which GestureRecognised events the
 * toolkit raises with the gestures loaded from the Gestures folder.
 */
using System;
using System.Collections.Generic;

using Microsoft.Kinect;

using Xunit;

using Zalratec.Kinect.Toolkit;
using Zalratec.Kinect.Toolkit.GestureEngine;

namespace Zalratec.Kinect.Tests
{
    public class GestureTests
    {
        private readonly List<GestureEventArgs> recognised = new List<GestureEventArgs>();

        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own toolkit on the one
        /// sensor and its own list.
        /// </summary>
        public GestureTests()
        {
            KinectToolkit sensor = new KinectToolkit(true);
            sensor.GestureRecognised += (sender, e) => recognised.Add(e);
        }

        [Fact]
        public void Swipe_IsRecognisedOnceForItsPlayer()
        {
            // Slot 3 is expected to come back as PlayerID 3.
            Frames.Raise(0, 3, Frames.Person(42, SkeletonTrackingState.Tracked, 0.5f, 0.2f));
            Frames.Raise(100, 3, Frames.Person(42, SkeletonTrackingState.Tracked, -0.3f, 0.2f));
            // A completed gesture starts over at its first step, so this third frame with the hand
            // still left must not add a second recognition.
            Frames.Raise(200, 3, Frames.Person(42, SkeletonTrackingState.Tracked, -0.3f, 0.2f));

            GestureEventArgs gesture = Assert.Single(recognised);
            Assert.Equal("SwipeLeft", gesture.GestureName);
            Assert.Equal(3, gesture.PlayerID);
            Assert.Equal(42, gesture.TrackingID);
            Assert.True(Guid.TryParse(gesture.UniqueId, out Guid unused));
        }

        [Fact]
        public void Swipe_SecondStepAfterStepTimeout_IsNoGesture()
        {
            Frames.Raise(0, 1, Frames.Person(7, SkeletonTrackingState.Tracked, 0.5f, 0.2f));
            // The test expects 1001 ms to exceed the swipe's StepTimeout, so Check falls back to
            // step 0 before it tests this pose.
            Frames.Raise(1001, 1, Frames.Person(7, SkeletonTrackingState.Tracked, -0.3f, 0.2f));

            Assert.Empty(recognised);
        }

        [Fact]
        public void Swipe_ByUntrackedSkeleton_IsNeverChecked()
        {
            // The toolkit skips PositionOnly skeletons before calling Gesture.Check.
            Frames.Raise(0, 1, Frames.Person(7, SkeletonTrackingState.PositionOnly, 0.5f, 0.2f));
            Frames.Raise(100, 1, Frames.Person(7, SkeletonTrackingState.PositionOnly, -0.3f, 0.2f));

            Assert.Empty(recognised);
        }

        [Fact]
        public void RaisedHand_HeldOverManyFrames_IsRecognisedOnce()
        {
            Frames.Raise(0, 1, Frames.Person(7, SkeletonTrackingState.Tracked, 0.3f, 0.2f));
            // 60 frames 33 ms apart hold the hand up for about 2 s; a held pose must be reported
            // only once.
            for (int frame = 1; frame <= 60; frame++)
                Frames.Raise(frame * 33, 1, Frames.Person(7, SkeletonTrackingState.Tracked, 0.3f, 0.8f));

            Assert.Equal("RaiseRightHand", Assert.Single(recognised).GestureName);
        }
    }
}
