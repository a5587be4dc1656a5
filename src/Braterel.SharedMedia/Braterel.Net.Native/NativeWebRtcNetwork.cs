/*
 * Layers WebRTC peers over a signaling network: Update drains signaling events, creates one
 * WebRtcDataPeer per connection, relays offers and answers, and republishes events to the queue
 * that Dequeue reads. A connection is announced as NewConnection only after its peer reports
 * ready, so Update must keep running through the handshake.
 */
using System;
using System.Collections.Generic;

namespace Braterel.Net.Native
{
    public class NativeWebRtcNetwork : IDisposable
    {
        IBasicNetwork mSignaling;
        string[] mUrls;
        Queue<NetworkEvent> mEvents = new Queue<NetworkEvent>();

        protected NativeWebRtcNetworkFactory Factory { get; }
        /// <summary>
        /// Live peers keyed by signaling connection id; an entry is added on NewConnection and
        /// removed on Disconnected or Dispose.
        /// </summary>
        protected Dictionary<ConnectionId, WebRtcDataPeer> IdToConnection { get; } = new Dictionary<ConnectionId, WebRtcDataPeer>();

        public NativeWebRtcNetwork(SignalingConfig signalingConfig, string[] urls, NativeWebRtcNetworkFactory factory)
        {
            mSignaling = signalingConfig.Network;
            mUrls = urls;
            Factory = factory;
        }

        /// <summary>
        /// Overridable so a subclass can create a different peer type for each connection.
        /// </summary>
        protected virtual WebRtcDataPeer CreatePeer(ConnectionId peerId, string[] urls, NativeWebRtcNetworkFactory factory)
        {
            return new WebRtcDataPeer(peerId, urls, factory);
        }

        public void StartServer(string address)
        {
            mSignaling.StartServer(address);
        }

        public void Connect(string address)
        {
            mSignaling.Connect(address);
        }

        public bool Dequeue(out NetworkEvent evt)
        {
            return mEvents.TryDequeue(out evt);
        }

        public void Update()
        {
            NetworkEvent evt;
            while (mSignaling.Dequeue(out evt))
            {
                ConnectionId id = evt.ConnectionId;
                WebRtcDataPeer peer;
                if (evt.Type == NetEventType.NewConnection)
                {
                    peer = CreatePeer(id, mUrls, Factory);
                    IdToConnection[id] = peer;
                    //the side that connected knows the address and sends the offer
                    if (evt.Info != "")
                    {
                        // With LocalNetwork the dialing side gets the address as Info and the
                        // accepting side gets an empty string, so exactly one side offers.
                        mSignaling.SendData(id, peer.CreateOffer());
                    }
                }
                else if (IdToConnection.TryGetValue(id, out peer))
                {
                    if (evt.Type == NetEventType.ReliableMessageReceived)
                    {
                        string answer = peer.HandleSignalingMessage(evt.Info);
                        if (answer != null)
                        {
                            mSignaling.SendData(id, answer);
                        }
                        // Readiness is checked right after each handled message; with WebRtcCSharp
                        // here the answering peer is ready after the offer and the offering peer
                        // after the answer.
                        if (peer.IsReady)
                        {
                            // Info is empty on both sides, so both report equal events for the
                            // same connection.
                            mEvents.Enqueue(new NetworkEvent(NetEventType.NewConnection, id, ""));
                        }
                    }
                    else if (evt.Type == NetEventType.Disconnected)
                    {
                        peer.Dispose();
                        IdToConnection.Remove(id);
                        mEvents.Enqueue(evt);
                    }
                }
                else
                {
                    // Events with no peer, such as ServerInitialized, ServerInitFailed and
                    // ConnectionFailed carrying ConnectionId.INVALID, pass through unchanged.
                    mEvents.Enqueue(evt);
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (WebRtcDataPeer peer in IdToConnection.Values)
                {
                    peer.Dispose();
                }
                IdToConnection.Clear();
                mSignaling.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
