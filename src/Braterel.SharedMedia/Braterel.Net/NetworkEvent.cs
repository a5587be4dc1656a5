/*
 * Signaling event types used by all networks; a connection id of -1, INVALID, marks events tied to
 * no connection, and records give the value equality that the tests compare with.
 */
using System;

namespace Braterel.Net
{
    public record struct ConnectionId(short id)
    {
        public static readonly ConnectionId INVALID = new ConnectionId(-1);
    }

    public enum NetEventType
    {
        ServerInitialized, ServerInitFailed, NewConnection, ConnectionFailed, Disconnected, ReliableMessageReceived
    }

    public record NetworkEvent(NetEventType Type, ConnectionId ConnectionId, string Info);

    public interface IBasicNetwork : IDisposable
    {
        void StartServer(string address);
        void Connect(string address);
        void SendData(ConnectionId id, string message);
        bool Dequeue(out NetworkEvent evt);
    }

    public record SignalingConfig(IBasicNetwork Network);
}
