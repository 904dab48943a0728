/*
 * Runs a WPF test window for a Kinect sensor through KinectToolkit, connecting once from
 * Window_Loaded. Each AllFramesReady event then redraws the colour and depth images, refreshes the
 * joint list every so many frames and moves ellipses for the first tracked skeleton. Recognised
 * gestures and WebSocket server messages are added to list views with a timestamp. The sensor
 * field stays null when connecting fails, so the control handlers check it first.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using Microsoft.Kinect;

using Zalratec.Kinect.WebSocketServer;
using Zalratec.Kinect.Toolkit;
using Zalratec.Kinect.Toolkit.GestureEngine;

namespace Zalratec.Kinect.TestSuite
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Single toolkit instance; it stays null if TryConnect fails, and the handlers below then
        /// do nothing.
        /// </summary>
        private KinectToolkit sensor;
        /// <summary>
        /// Created with the window but only started from btnWSConnect_Click; its DebugMessage event
        /// is hooked in TryConnect.
        /// </summary>
        private Server KWSS = new Server();
        /// <summary>
        /// Reused for every skeleton frame; while it is null, RenderSkeletalElements does nothing.
        /// </summary>
        private Skeleton[] skeletonData;

        // start controlling uielements
        Dictionary<JointType, Ellipse> skeletonJoints = new Dictionary<JointType, Ellipse>();

        /// <summary>
        /// Joint list rows keyed by joint type and player slot, such as HandLeft-2; the index
        /// dictionary below gives each key's position in lvJoints.
        /// </summary>
        Dictionary<String, JointItem> lvJointItems = new Dictionary<string, JointItem>();
        Dictionary<String, int> lvJointItemsIndex = new Dictionary<string, int>();

        SolidColorBrush seFill = Brushes.Green;
        SolidColorBrush seFillFail = Brushes.Red;
        SolidColorBrush seStroke = Brushes.Black;
        int seStrokeThickness = 1;
        int seWidth = 10;
        int seHeight = 10;

        int canvasWidth = 320;
        int canvasHeight = 240;

        // end controlling uielements

        int lvjointframecount = 0;

        /// <summary>
        /// Lets the one button toggle between starting and stopping the WebSocket server.
        /// </summary>
        bool wsServiceStarted = false;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TryConnect();
        }

        private void TryConnect() 
        {
            try
            {
                // Constructing the toolkit is what reaches the sensor; an exception from this or
                // any later step ends up in the status label instead of escaping Window_Loaded.
                sensor = new KinectToolkit(true);
                skeletonData = new Skeleton[sensor.Current.SkeletonStream.FrameSkeletonArrayLength];

                sensor.CollectFrameRate = true;
                // From here on the window is updated from these two events and the controls' own
                // handlers.
                sensor.AllFramesReady += new KinectToolkit.AllFramesReadyEventHandler(sensor_AllFramesReady);
                sensor.GestureRecognised += new KinectToolkit.GestureEventHandler<GestureEventArgs>(sensor_GestureRecognised);

                // Hooked now so server messages reach the event list once the server is started
                // later.
                KWSS.DebugMessage += new Server.DebugHandler(KWSS_DebugMessage);


                lblStatus.Content = string.Format("Status: {0}", sensor.Current.Status.ToString());
                lblGestureFolder.Content = string.Format("Gesture Folder: {0}", sensor.GesturePath);

                lblElevationData.Content = sensor.ElevationAngle;
                slElevation.Value = sensor.ElevationAngle;

                // Lists each gesture name the toolkit exposes, from the folder shown above.
                foreach (Gesture gesture in sensor.Gestures)
                {
                    ListViewItem gs = new ListViewItem();
                    gs.Content = gesture.Name;

                    lvGestures.Items.Add(gs);
                }
            }
            catch (Exception ex) 
            {
                lblStatus.Content = string.Format("Status: {0}", ex.Message);
            }
        }
        
        private void sensor_AllFramesReady(object sender, AllFramesReadyEventArgs e)
        {
            // Reads the toolkit's FrameRate, which is collected because CollectFrameRate was
            // switched on in TryConnect.
            lblFps.Content = string.Format("FPS: {0}", sensor.FrameRate);

            sensor_ColorFrameReady(e);
            sensor_DepthFrameReady(e);

            RenderSkeletalElements(e);
        }

        private void sensor_ColorFrameReady(AllFramesReadyEventArgs e)
        {
            // Open returns null when no frame is available any more; the image then keeps its
            // previous picture.
            using (ColorImageFrame colorFrame = e.OpenColorImageFrame())
            {
                // The final released call will dispose of the colorframe
                if (colorFrame == null)
                    return;

                byte[] pixelData = new byte[colorFrame.PixelDataLength];
                colorFrame.CopyPixelDataTo(pixelData);

                // Bytes per row, assuming four bytes per colour pixel to match Bgr32; a
                // 640-pixel-wide frame gives 2560.
                int stride = colorFrame.Width * 4;

                colorImage.Source = BitmapSource.Create(colorFrame.Width, colorFrame.Height, 96, 96, PixelFormats.Bgr32, null, pixelData, stride);
            }
        }

        private void sensor_DepthFrameReady(AllFramesReadyEventArgs e)
        {
            using (DepthImageFrame depthFrame = e.OpenDepthImageFrame())
            {
                // The final released call will dispose of the depthframe
                if (depthFrame == null)
                    return;

                byte[] pixelData = Helpers.GenerateColoredBytes(depthFrame);
                int stride = depthFrame.Width * 4;

                depthImage.Source = BitmapSource.Create(depthFrame.Width, depthFrame.Height, 96, 96, PixelFormats.Bgr32, null, pixelData, stride);
            }
        }

        private void RenderSkeletalElements(AllFramesReadyEventArgs e)
        {
            if (skeletonData != null)
            {
                using (SkeletonFrame skeletonFrame = e.OpenSkeletonFrame())
                {
                    // The final released call will dispose of the skeletonFrame
                    if (skeletonFrame == null)
                        return;

                    skeletonFrame.CopySkeletonDataTo(skeletonData);

                    int playerNumber = 1;

                    // The joint list is rebuilt only when this count reaches the current
                    // FrameRate; at 30 the list refreshes on every 30th frame, and at zero it
                    // refreshes every frame.
                    lvjointframecount++;

                    if (lvjointframecount >= sensor.FrameRate) 
                    {
                        // Visits every skeleton slot, tracked or not, so rows appear for all
                        // slots; playerNumber is the slot position plus one, not a tracking ID.
                        foreach (Skeleton skeleton in skeletonData)
                        {
                            foreach (Joint joint in skeleton.Joints)
                            {
                                string jointindexer = joint.JointType.ToString() + "-" + Convert.ToString(playerNumber);

                                // The first time a key is seen, a row is added and its index
                                // recorded; rows are only ever appended, so those indexes stay
                                // valid.
                                if (!lvJointItems.ContainsKey(jointindexer))
                                {
                                    JointItem newItem = new JointItem();
                                    ListViewItem lvi = new ListViewItem();

                                    newItem.Name = joint.JointType.ToString();
                                    newItem.State = joint.TrackingState.ToString();
                                    newItem.Player = playerNumber;
                                    newItem.X = joint.Position.X;
                                    newItem.Y = joint.Position.Y;
                                    newItem.Z = joint.Position.Z;

                                    lvJointItems.Add(jointindexer, newItem);

                                    lvi.Content = lvJointItems[jointindexer];

                                    int jointIndex = lvJoints.Items.Add(lvi);
                                    lvJointItemsIndex.Add(jointindexer, jointIndex);
                                }
                                else
                                {
                                    JointItem newItem = new JointItem();

                                    newItem.Name = joint.JointType.ToString();
                                    newItem.State = joint.TrackingState.ToString();
                                    newItem.Player = playerNumber;
                                    newItem.X = joint.Position.X;
                                    newItem.Y = joint.Position.Y;
                                    newItem.Z = joint.Position.Z;

                                    // Later refreshes replace the row at the recorded index with a
                                    // new item holding this frame's values; the entry in
                                    // lvJointItems keeps its first values.
                                    lvJoints.Items[lvJointItemsIndex[jointindexer]] = newItem;
                                }
                            }

                            playerNumber++;
                        }

                        lvJoints.UpdateLayout();

                        lvjointframecount = 0;
                    }

                    // Draws only the first tracked skeleton, onto one shared ellipse per JointType.
                    bool skeletonDrawn = false;

                    playerNumber = 1;
                    // Slots that are not tracked, and every slot after the first drawn one, only
                    // advance playerNumber.
                    foreach (Skeleton skeleton in skeletonData)
                    {
                        if (skeletonDrawn == true || skeleton.TrackingState != SkeletonTrackingState.Tracked)
                        {
                            playerNumber++;
                            continue;
                        }

                        foreach (Joint joint in skeleton.Joints)
                        {

                            // One ellipse per joint type is created on first use and added to the
                            // canvas once; frames without a tracked skeleton leave the ellipses at
                            // their last positions.
                            if (!skeletonJoints.ContainsKey(joint.JointType))
                            {
                                Ellipse e1 = new Ellipse();

                                e1.Fill = seFill;
                                e1.Stroke = seStroke;
                                e1.StrokeThickness = seStrokeThickness;
                                e1.Width = seWidth;
                                e1.Height = seHeight;

                                skeletonJoints.Add(joint.JointType, e1);

                                cvSkeleton.Children.Add(skeletonJoints[joint.JointType]);
                            }

                            // Green marks a tracked joint; red covers every other joint tracking
                            // state, such as inferred.
                            if (joint.TrackingState == JointTrackingState.Tracked)
                            {
                                skeletonJoints[joint.JointType].Fill = seFill;
                            }
                            else
                            {
                                skeletonJoints[joint.JointType].Fill = seFillFail;
                            }

                            // Positions are mapped into the 320 by 240 canvas size held in the
                            // fields above.
                            Canvas.SetLeft(skeletonJoints[joint.JointType], Tools.PositionToScreen(Tools.Axis.X, joint.Position.X, canvasWidth));
                            Canvas.SetTop(skeletonJoints[joint.JointType], Tools.PositionToScreen(Tools.Axis.Y, joint.Position.Y, canvasHeight));
                        }
                        skeletonDrawn = true;

                        playerNumber++;
                    }
                }
            }
        }

        private void sensor_GestureRecognised(object sender, GestureEventArgs e)
        {
            // Each recognition adds a new row rather than updating one, so the list grows for as
            // long as the window runs.
            lblLastGesture.Content = String.Format("Last Gesture: {0}", e.GestureName);

            ListViewItem gs = new ListViewItem();

            string[] consoleMessage = new string[] 
            {
                DateTime.Now.ToString(), 
                e.GestureName,
                Convert.ToString(e.PlayerID),
                Convert.ToString(e.TrackingID),
                e.UniqueId
            };

            // The row content is a string array of time, gesture name, player ID, tracking ID and
            // unique ID.
            gs.Content = consoleMessage;

            lvRecognizedGestures.Items.Add(gs);
            lvRecognizedGestures.ScrollIntoView(gs);
        }

        private void slElevation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sensor == null)
                return;
            // The cast drops the fraction, so a slider value of 12.7 sets an angle of 12 while the
            // label shows 12.7.
            sensor.ElevationAngle = (int)slElevation.Value;
            lblElevationData.Content = Convert.ToString(slElevation.Value);
        }

        /// <summary>
        /// Both near-mode handlers do nothing until a sensor exists, so toggling the checkbox
        /// before connecting has no effect on it.
        /// </summary>
        private void cbNearmode_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sensor == null)
                return;
            sensor.NearMode = false;
        }

        private void cbNearmode_Checked(object sender, RoutedEventArgs e)
        {
            if (sensor == null)
                return;
            sensor.NearMode = true;
        }

        private void btnWSConnect_Click(object sender, RoutedEventArgs e)
        {
            if (sensor == null)
                return;

            // Stopping re-enables the port box so a different port can be entered before the next
            // start.
            if (wsServiceStarted)
            {
                KWSS.StopServer();
                txtPort.IsEnabled = true;
                wsServiceStarted = false;
                btnWSConnect.Content = "Start Server";

                WSDebug("WebSocket Server Stopped...");
            }   
            else
            {
                // A port that is not a number, or can't be listened on, is shown in the event list
                // and the server stays stopped.
                try
                {
                    // Convert.ToInt32 throws on non-numeric text, which the catch below reports;
                    // the sensor is handed to the server only on its first start and kept for
                    // later restarts.
                    KWSS.ServerPort = Convert.ToInt32(txtPort.Text);
                    if (KWSS.Sensor == null)
                        KWSS.Sensor = sensor;
                    KWSS.StartServer();
                }
                catch (Exception ex)
                {
                    WSDebug(ex.Message);
                    return;
                }

                // Reached only when StartServer returned without throwing, so the button text and
                // flag change only then.
                btnWSConnect.Content = "Stop Server";
                txtPort.IsEnabled = false;

                wsServiceStarted = true;

                WSDebug("WebSocket Server Started...");
            }
        }

        /// <summary>
        /// BeginInvoke queues WSDebug on the window's dispatcher and returns at once, because WPF
        /// controls may only be changed from the thread that owns them.
        /// </summary>
        private void KWSS_DebugMessage(string message)
        {
            // this is called from background thread

            // Sends to the UI thread
            this.Dispatcher.BeginInvoke(new WebSocketDebug(WSDebug), message);
        }

        public delegate void WebSocketDebug(String debugmessage);

        /// <summary>
        /// Must run on the UI thread; the button handler calls it directly and server messages
        /// arrive through the dispatcher.
        /// </summary>
        private void WSDebug(String debugmessage) 
        {
            ListViewItem gs = new ListViewItem();

            string[] consoleMessage = new string[] { DateTime.Now.ToString(), debugmessage };

            gs.Content = consoleMessage;

            lvWebSocketEvents.Items.Add(gs);
            lvWebSocketEvents.ScrollIntoView(gs);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Shuts the whole application down when this window closes.
            Application.Current.Shutdown();
        }
    }
}
