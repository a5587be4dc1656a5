/*
 * Simulates signaling inside one process: servers register by address in a static table, and
 * Connect links two instances under one id, so SendData enqueues straight into the other
 * instance's queue. Every result comes back as an event read through Dequeue, and the static state
 * is shared by all instances.
 */
using System.Collections.Generic;

namespace Braterel.Net
{
    public class LocalNetwork : IBasicNetwork
    {
        static Dictionary<string, LocalNetwork> sServers = new Dictionary<string, LocalNetwork>();
        /// <summary>
        /// Connection ids count up from 0 across all instances, so both ends of a link share one
        /// id.
        /// </summary>
        static short sNextId;

        string mAddress;
        Queue<NetworkEvent> mEvents = new Queue<NetworkEvent>();
        Dictionary<ConnectionId, LocalNetwork> mConnections = new Dictionary<ConnectionId, LocalNetwork>();

        public void StartServer(string address)
        {
            NetEventType type = NetEventType.ServerInitFailed;
            if (sServers.TryAdd(address, this))
            {
                mAddress = address;
                type = NetEventType.ServerInitialized;
            }
            // A taken address gives ServerInitFailed; either way the event carries the address and
            // ConnectionId.INVALID.
            mEvents.Enqueue(new NetworkEvent(type, ConnectionId.INVALID, address));
        }

        public void Connect(string address)
        {
            LocalNetwork server;
            if (sServers.TryGetValue(address, out server))
            {
                ConnectionId id = new ConnectionId(sNextId++);
                mConnections[id] = server;
                server.mConnections[id] = this;
                mEvents.Enqueue(new NetworkEvent(NetEventType.NewConnection, id, address));
                // Only the dialing side gets the address as Info; the accepting side gets an empty
                // string.
                server.mEvents.Enqueue(new NetworkEvent(NetEventType.NewConnection, id, ""));
            }
            else
            {
                mEvents.Enqueue(new NetworkEvent(NetEventType.ConnectionFailed, ConnectionId.INVALID, address));
            }
        }

        public void SendData(ConnectionId id, string message)
        {
            LocalNetwork other;
            // Unknown ids are dropped without any event.
            if (mConnections.TryGetValue(id, out other))
            {
                other.mEvents.Enqueue(new NetworkEvent(NetEventType.ReliableMessageReceived, id, message));
            }
        }

        public bool Dequeue(out NetworkEvent evt)
        {
            return mEvents.TryDequeue(out evt);
        }

        public void Dispose()
        {
            if (mAddress != null)
            {
                sServers.Remove(mAddress);
            }
            // Each linked instance loses its entry and gets Disconnected for the shared id; this
            // instance queues nothing for itself.
            foreach (var connection in mConnections)
            {
                connection.Value.mConnections.Remove(connection.Key);
                connection.Value.mEvents.Enqueue(new NetworkEvent(NetEventType.Disconnected, connection.Key, ""));
            }
            mConnections.Clear();
        }
    }
}
