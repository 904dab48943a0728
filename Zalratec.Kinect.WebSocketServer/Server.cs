/*
 * Forwards the toolkit's frame and gesture events to WebSocket clients through an HttpListener.
 * StartServer opens the listener, starts a background thread that accepts clients, and subscribes
 * to the toolkit's two events; StopServer undoes these steps in reverse order and aborts the
 * remaining clients. Each accepted client gets its own thread, which reads until the client closes
 * and then removes it from the shared client list. The frame and gesture handlers run on the
 * sensor's frame thread. They build anonymous objects and send them as JSON to a snapshot of that
 * list, and the list is only touched under its own lock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;

using Microsoft.Kinect;

using Zalratec.Kinect.Toolkit;
using Zalratec.Kinect.Toolkit.GestureEngine;

namespace Zalratec.Kinect.WebSocketServer
{
    /// <summary>
    /// Streams the tracked skeletons of every frame and every recognised gesture, as JSON text
    /// messages, to the WebSocket clients connected on localhost at ServerPort.
    /// </summary>
    public class Server
    {
        public delegate void DebugHandler(string message);

        /// <summary>
        /// Raised from the server's own threads when a client connects or disconnects.
        /// </summary>
        public event DebugHandler DebugMessage;

        /// <summary>
        /// Replaced on each StartServer, so a stopped server can be started again on a fresh
        /// listener.
        /// </summary>
        private HttpListener listener;
        private readonly List<WebSocket> clients = new List<WebSocket>();
        private Skeleton[] skeletonData;

        public int ServerPort { get; set; }
        public KinectToolkit Sensor { get; set; }

        public void StartServer()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", ServerPort));
            listener.Start();

            Thread acceptThread = new Thread(Accept);
            acceptThread.IsBackground = true;
            // The listener is passed as the thread's state, so each accept loop keeps the listener
            // it was started with even after a restart replaces the field.
            acceptThread.Start(listener);

            // CopySkeletonDataTo overwrites this one buffer on every frame; the buffer is only
            // read on the frame thread.
            skeletonData = new Skeleton[Sensor.Current.SkeletonStream.FrameSkeletonArrayLength];
            Sensor.AllFramesReady += new KinectToolkit.AllFramesReadyEventHandler(Sensor_AllFramesReady);
            Sensor.GestureRecognised += new KinectToolkit.GestureEventHandler<GestureEventArgs>(Sensor_GestureRecognised);
        }

        public void StopServer()
        {
            // A new delegate built from the same method and target compares equal, so this removes
            // the handler added in StartServer.
            Sensor.AllFramesReady -= new KinectToolkit.AllFramesReadyEventHandler(Sensor_AllFramesReady);
            Sensor.GestureRecognised -= new KinectToolkit.GestureEventHandler<GestureEventArgs>(Sensor_GestureRecognised);

            // Closing makes the GetContext call blocked in Accept throw, which ends that accept
            // thread.
            listener.Close();

            // Clients() returns a copy, so receive threads can drop clients while this loop runs.
            foreach (WebSocket client in Clients())
                client.Abort();
        }

        private void Accept(object state)
        {
            HttpListener httpListener = (HttpListener)state;

            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = httpListener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }

                // Plain HTTP requests get 400 and the loop goes on waiting for the next request.
                if (!context.Request.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    context.Response.Close();
                    continue;
                }

                WebSocket client;
                try
                {
                    // Blocks this accept thread until the handshake completes; null asks for no
                    // subprotocol.
                    client = context.AcceptWebSocketAsync(null).Result.WebSocket;
                }
                catch (Exception)
                {
                    // The handshake failed; that client is not kept.
                    continue;
                }

                string address = context.Request.RemoteEndPoint.ToString();

                lock (clients)
                {
                    clients.Add(client);
                }
                Debug("Client connected: " + address);

                // Each loop pass declares a new client and address, so each receive thread
                // captures its own.
                Thread receiveThread = new Thread(() => Receive(client, address));
                receiveThread.IsBackground = true;
                receiveThread.Start();
            }
        }

        /// <summary>
        /// Reads, and ignores, what the client sends until it closes or is gone, then drops it.
        /// </summary>
        private void Receive(WebSocket client, string address)
        {
            // Longer messages arrive over several reads; each read is discarded unless it is a
            // Close.
            byte[] buffer = new byte[1024];

            try
            {
                while (client.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result.MessageType != WebSocketMessageType.Close)
                {
                }

                // Answers the client's close frame with a closing frame of its own.
                client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait();
            }
            catch (Exception)
            {
                // The client has gone.
            }

            // Runs after a clean close and after a failure alike; removing a client that Send
            // already dropped does nothing.
            Drop(client);
            Debug("Client disconnected: " + address);
        }

        private void Sensor_AllFramesReady(object sender, AllFramesReadyEventArgs e)
        {
            // A null frame means the skeleton stream is off, and no message is sent for that
            // frame.
            using (SkeletonFrame skeletonFrame = e.OpenSkeletonFrame())
            {
                if (skeletonFrame == null)
                    return;

                skeletonFrame.CopySkeletonDataTo(skeletonData);
            }

            // Only Tracked skeletons are sent; with none tracked the message still goes out, with
            // an empty skeletons array.
            List<object> skeletons = new List<object>();
            for (int slot = 0; slot < skeletonData.Length; slot++)
            {
                Skeleton skeleton = skeletonData[slot];
                if (skeleton.TrackingState != SkeletonTrackingState.Tracked)
                    continue;

                List<object> joints = new List<object>();
                foreach (Joint joint in skeleton.Joints)
                {
                    // Joints appear in JointType order, with enum names as text, for example name
                    // "HandRight" and state "Tracked".
                    joints.Add(new
                    {
                        name = joint.JointType.ToString(),
                        state = joint.TrackingState.ToString(),
                        x = joint.Position.X,
                        y = joint.Position.Y,
                        z = joint.Position.Z
                    });
                }

                // player is the 1-based slot, matching GestureEventArgs.PlayerID: array index 2 is
                // player 3.
                skeletons.Add(new { player = slot + 1, trackingId = skeleton.TrackingId, joints = joints });
            }

            Send(new { type = "skeletons", skeletons = skeletons });
        }

        private void Sensor_GestureRecognised(object sender, GestureEventArgs e)
        {
            Send(new { type = "gesture", gesture = e.GestureName, player = e.PlayerID, trackingId = e.TrackingID, uniqueId = e.UniqueId });
        }

        /// <summary>
        /// Sends one JSON text message to every client; a client that fails is dropped.
        /// </summary>
        private void Send(object message)
        {
            // Serialised once and the same bytes are reused for every client; the JSON names are
            // the anonymous properties as written.
            ArraySegment<byte> bytes = new ArraySegment<byte>(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(message)));

            foreach (WebSocket client in Clients())
            {
                try
                {
                    // Wait blocks the frame thread until this client's send finishes, so clients
                    // are served one after another.
                    client.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                }
                catch (Exception)
                {
                    Drop(client);
                }
            }
        }

        /// <summary>
        /// The copy is taken under the lock, so callers can send or abort without holding it.
        /// </summary>
        private WebSocket[] Clients()
        {
            lock (clients)
            {
                return clients.ToArray();
            }
        }

        private void Drop(WebSocket client)
        {
            lock (clients)
            {
                clients.Remove(client);
            }
        }

        private void Debug(string message)
        {
            // Copying the handler first keeps an unsubscribe between the check and the call from
            // leaving a null.
            DebugHandler handler = DebugMessage;
            if (handler != null)
                handler(message);
        }
    }
}
