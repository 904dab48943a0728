/*
 * Runs a Server on a free local port with a real ClientWebSocket and checks the JSON it sends and
 * the port closing after StopServer.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;

using Microsoft.Kinect;

using Xunit;

using Zalratec.Kinect.Toolkit;
using Zalratec.Kinect.WebSocketServer;

namespace Zalratec.Kinect.Tests
{
    public class ServerTests
    {
        private readonly Server server = new Server();
        private readonly ManualResetEventSlim connected = new ManualResetEventSlim();

        public ServerTests()
        {
            // Port 0 lets the system choose a free port; the probe is stopped so the server can
            // bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            server.ServerPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            server.Sensor = new KinectToolkit(true);
            // The connected signal is set after Accept has added the client, so frames raised
            // later are not sent to an empty list.
            server.DebugMessage += message =>
            {
                if (message.StartsWith("Client connected: "))
                    connected.Set();
            };
        }

        [Fact]
        public void Client_GetsSkeletonsAndGestures()
        {
            server.StartServer();
            try
            {
                ClientWebSocket client = Connect();
                Assert.True(connected.Wait(5000));

                // The toolkit raises GestureRecognised before AllFramesReady. The wire order is
                // therefore frame 1's skeletons, frame 2's gesture, then frame 2's skeletons,
                // which is why the first message holds X 0.5.
                Frames.Raise(0, 3, Frames.Person(42, SkeletonTrackingState.Tracked, 0.5f, 0.2f));
                Frames.Raise(100, 3, Frames.Person(42, SkeletonTrackingState.Tracked, -0.3f, 0.2f));

                JsonElement skeletons = Receive(client);
                Assert.Equal("skeletons", skeletons.GetProperty("type").GetString());
                JsonElement skeleton = Assert.Single(skeletons.GetProperty("skeletons").EnumerateArray());
                Assert.Equal(3, skeleton.GetProperty("player").GetInt32());
                Assert.Equal(42, skeleton.GetProperty("trackingId").GetInt32());
                // Indexing by JointType works because the joints are serialised in JointType
                // order.
                JsonElement hand = skeleton.GetProperty("joints")[(int)JointType.HandRight];
                Assert.Equal("HandRight", hand.GetProperty("name").GetString());
                Assert.Equal("Tracked", hand.GetProperty("state").GetString());
                Assert.Equal(0.5, hand.GetProperty("x").GetDouble(), 5);

                JsonElement gesture = Receive(client);
                Assert.Equal("gesture", gesture.GetProperty("type").GetString());
                Assert.Equal("SwipeLeft", gesture.GetProperty("gesture").GetString());
                Assert.Equal(3, gesture.GetProperty("player").GetInt32());
                Assert.Equal(42, gesture.GetProperty("trackingId").GetInt32());
                Assert.False(string.IsNullOrEmpty(gesture.GetProperty("uniqueId").GetString()));
            }
            finally
            {
                server.StopServer();
            }
        }

        [Fact]
        public void StopServer_ClosesThePortUntilStartedAgain()
        {
            server.StartServer();
            server.StopServer();
            // StartServer builds a new listener, so the port opens again after a stop.
            server.StartServer();
            Connect();
            Assert.True(connected.Wait(5000));
            server.StopServer();

            // With the listener closed, the handshake fails and Connect throws after disposing its
            // client.
            Assert.ThrowsAny<WebSocketException>(() => Connect());
        }

        private ClientWebSocket Connect()
        {
            ClientWebSocket client = new ClientWebSocket();
            try
            {
                client.ConnectAsync(new Uri("ws://localhost:" + server.ServerPort + "/"), CancellationToken.None).GetAwaiter().GetResult();
            }
            finally
            {
                // Only an open client is handed back; a failed one is disposed before the
                // exception leaves.
                if (client.State != WebSocketState.Open)
                    client.Dispose();
            }
            return client;
        }

        private static JsonElement Receive(ClientWebSocket client)
        {
            byte[] buffer = new byte[65536];
            int length = 0;
            WebSocketReceiveResult result;
            do
            {
                // Appends each fragment after the ones already read; the 5000 ms token makes a
                // missing message fail the test instead of hanging.
                result = client.ReceiveAsync(new ArraySegment<byte>(buffer, length, buffer.Length - length), new CancellationTokenSource(5000).Token).GetAwaiter().GetResult();
                length += result.Count;
            }
            while (!result.EndOfMessage);

            return JsonDocument.Parse(Encoding.UTF8.GetString(buffer, 0, length)).RootElement;
        }
    }
}
