/*
 * Relays signaling through a WebSocket server: each command is sent as a serialized NetworkEvent
 * whose type names the request, and events sent back by the server are deserialized into a queue
 * for Dequeue.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using WebSocketSharp;

namespace Braterel.Net
{
    public class WebsocketNetwork : IBasicNetwork
    {
        WebSocket mSocket;
        ConcurrentQueue<NetworkEvent> mEvents = new ConcurrentQueue<NetworkEvent>();

        public WebsocketNetwork(string url)
        {
            mSocket = new WebSocket(url);
            // OnMessage runs on WebSocketSharp's receiving thread, hence the concurrent queue.
            mSocket.OnMessage += (sender, e) => mEvents.Enqueue(JsonSerializer.Deserialize<NetworkEvent>(e.Data));
            mSocket.Connect();
        }

        void Send(NetEventType type, ConnectionId id, string info)
        {
            mSocket.Send(JsonSerializer.Serialize(new NetworkEvent(type, id, info)));
        }

        public void StartServer(string address)
        {
            Send(NetEventType.ServerInitialized, ConnectionId.INVALID, address);
        }

        public void Connect(string address)
        {
            // NewConnection serves as the connect request here, as ServerInitialized does for
            // starting a server above.
            Send(NetEventType.NewConnection, ConnectionId.INVALID, address);
        }

        public void SendData(ConnectionId id, string message)
        {
            Send(NetEventType.ReliableMessageReceived, id, message);
        }

        public bool Dequeue(out NetworkEvent evt)
        {
            return mEvents.TryDequeue(out evt);
        }

        public void Dispose()
        {
            mSocket.Close();
        }
    }
}
