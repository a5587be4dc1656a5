/*
 * Wraps one native peer connection and plays the offering or the answering role of the handshake,
 * chosen by whether CreateOffer was called before the first message.
 */
using System;
using WebRtcCSharp;

namespace Braterel.Net.Native
{
    public class WebRtcDataPeer : IDisposable
    {
        string[] mUrls;
        NativeWebRtcNetworkFactory mFactory;
        bool mOffered;

        protected PeerConnection mPeer;
        protected PeerConnectionInterface.RTCOfferAnswerOptions mOfferOptions = new PeerConnectionInterface.RTCOfferAnswerOptions();

        public WebRtcDataPeer(ConnectionId ownConnectionId, string[] urls, NativeWebRtcNetworkFactory factory)
        {
            mUrls = urls;
            mFactory = factory;
            // Virtual call from the constructor: an override runs before the subclass constructor
            // body, and it needs the factory already initialized.
            OnSetup();
        }

        protected virtual void OnSetup()
        {
            mPeer = mFactory.NativeFactory.CreatePeerConnection(mUrls);
        }

        protected virtual bool IsRtcReady()
        {
            return mPeer.IsConnected;
        }

        protected virtual void OnCleanup()
        {
            mPeer.Dispose();
        }

        public string CreateOffer()
        {
            mOffered = true;
            return mPeer.CreateOffer(mOfferOptions);
        }

        public string HandleSignalingMessage(string msg)
        {
            // The offering side takes the next message as the answer and sends nothing back; the
            // other side takes it as the offer and returns its answer.
            if (mOffered)
            {
                mPeer.SetRemoteDescription(msg);
                return null;
            }
            return mPeer.CreateAnswer(msg);
        }

        public bool IsReady
        {
            get
            {
                return IsRtcReady();
            }
        }

        public void Dispose()
        {
            OnCleanup();
        }
    }
}
