/*
 * Adds media to a data peer: the constructor asks offers to receive both audio and video, setup
 * routes streams added by the native peer to OnAddStream, and each frame of the remote stream is
 * written into a FrameBuffer that the owner polls through TryGetRemoteFrame.
 */
using Braterel.Net;
using Braterel.Net.Native;
using WebRtcCSharp;

namespace Braterel.Media.Native
{
    public class MediaPeer : WebRtcDataPeer
    {
        RTCMediaStream mRemoteStream;
        FrameBuffer mBuffer;

        public MediaPeer(ConnectionId ownConnectionId, string[] urls, NativeWebRtcNetworkFactory factory)
            :base(ownConnectionId, urls, factory)
        {
            // Created here, before setup, so OnAddStream always has a buffer to subscribe.
            mBuffer = new FrameBuffer();

            mOfferOptions = new PeerConnectionInterface.RTCOfferAnswerOptions();
            //enable audio and video for now
            mOfferOptions.offer_to_receive_audio = 1;
            mOfferOptions.offer_to_receive_video = 1;
        }

        protected override void OnSetup()
        {
            base.OnSetup();

            mPeer.OnAddStream = OnAddStream;
        }

        public void AddLocalStream(RTCMediaStream stream)
        {
            mPeer.AddStream(stream);
        }

        void OnAddStream(RTCMediaStream stream)
        {
            mRemoteStream = stream;
            // Only the latest added stream is kept, and its frames reach mBuffer, which drops
            // incoming frames while an unread one is still pending.
            mRemoteStream.OnFrame = mBuffer.OnFrame;
        }
        
        protected override bool IsRtcReady()
        {
            return base.IsRtcReady();
        }

        public RawFrame TryGetRemoteFrame()
        {
            // Returns null when no frame arrived since the last call; a returned frame is not
            // written to until the following successful call.
            return mBuffer.TryGetFrame();
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();
            
            if (mRemoteStream != null)
            {
                mRemoteStream.Dispose();
                mRemoteStream = null;
            }
        }
    }
}
