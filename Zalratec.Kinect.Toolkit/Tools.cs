namespace Zalratec.Kinect.Toolkit
{
    public static class Tools
    {
        public enum Axis
        {
            X,
            Y
        }

        /// <summary>
        /// Maps skeleton space, -1 to 1 m about the sensor's centre line, onto a canvas side of size
        /// pixels. Y is flipped, since skeleton Y points up and the screen's down.
        /// </summary>
        public static double PositionToScreen(Axis axis, float position, int size)
        {
            if (axis == Axis.Y)
                position = -position;

            return (position + 1) * size / 2.0;
        }
    }
}
