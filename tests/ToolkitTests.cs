/*
 * Checks the toolkit against the sensor that Frames exposes and drives by hand: startup and
 * settings on that sensor, event forwarding with a frame-rate count, and the mapping from skeleton
 * coordinates to canvas pixels.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Kinect;

using Xunit;

using Zalratec.Kinect.Toolkit;

namespace Zalratec.Kinect.Tests
{
    public class ToolkitTests
    {
        [Fact]
        public void Connecting_StartsTheSensorAndListsTheShippedGestures()
        {
            KinectToolkit sensor = new KinectToolkit(true);

            Assert.Same(Frames.Sensor, sensor.Current);
            Assert.True(sensor.Current.IsRunning);
            Assert.True(sensor.Current.ColorStream.IsEnabled && sensor.Current.DepthStream.IsEnabled && sensor.Current.SkeletonStream.IsEnabled);
            Assert.Equal("Gestures", Path.GetFileName(sensor.GesturePath));
            Assert.Equal(new[] { "RaiseRightHand", "SwipeLeft" }, sensor.Gestures.Select(g => g.Name));
            // The constructor flag decides whether gestures are loaded; false leaves the list
            // empty.
            Assert.Empty(new KinectToolkit(false).Gestures);

            // The values are read back from Frames.Sensor, so the toolkit properties must write
            // through to the shared sensor.
            sensor.ElevationAngle = 12;
            sensor.NearMode = true;
            Assert.Equal(12, Frames.Sensor.ElevationAngle);
            Assert.Equal(DepthRange.Near, Frames.Sensor.DepthStream.Range);
            sensor.NearMode = false;
            Assert.Equal(DepthRange.Default, Frames.Sensor.DepthStream.Range);
        }

        [Fact]
        public void AllFramesReady_PassesFramesOnAndCountsFrameRate()
        {
            KinectToolkit sensor = new KinectToolkit(false);
            sensor.CollectFrameRate = true;
            List<int> frameRates = new List<int>();
            List<ColorImageFrame> colorFrames = new List<ColorImageFrame>();
            ColorImageFrame colorFrame = new ColorImageFrame(1, 1, new byte[4]);
            sensor.AllFramesReady += (sender, e) =>
            {
                colorFrames.Add(e.OpenColorImageFrame());
                frameRates.Add(sensor.FrameRate);
            };

            // Timestamps run 0, 33, 66 … 1000 ms, so the 31st frame lands exactly one second after
            // the first.
            for (int frame = 0; frame <= 30; frame++)
                Frames.Raise(frame * 1000 / 30, 1, new Skeleton(), colorFrame);

            Assert.All(colorFrames, frame => Assert.Same(colorFrame, frame));
            Assert.Equal(31, frameRates.Count);
            // The rate stays 0 until a full second has passed; at 1000 ms it reports the 30 frames
            // counted in that second.
            Assert.All(frameRates.Take(30), rate => Assert.Equal(0, rate));
            Assert.Equal(30, frameRates[30]);
        }

        [Fact]
        public void PositionToScreen_MapsBothAxesOntoTheCanvas()
        {
            // X runs left to right, so 0 lands at the centre (160 of 320); Y is flipped, so +1 is
            // the top edge and −1 the bottom.
            Assert.Equal(0, Tools.PositionToScreen(Tools.Axis.X, -1f, 320));
            Assert.Equal(160, Tools.PositionToScreen(Tools.Axis.X, 0f, 320));
            Assert.Equal(320, Tools.PositionToScreen(Tools.Axis.X, 1f, 320));
            Assert.Equal(0, Tools.PositionToScreen(Tools.Axis.Y, 1f, 240));
            Assert.Equal(240, Tools.PositionToScreen(Tools.Axis.Y, -1f, 240));
        }
    }
}
