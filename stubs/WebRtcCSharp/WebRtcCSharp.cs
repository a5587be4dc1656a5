// Stand-in for the native WebRTC library: a camera of numbered frames, and peers that meet in one process.
using System;
using System.Collections.Generic;
using System.Threading;

namespace WebRtcCSharp
{
    public class MediaConstraints
    {
        public bool audio, video;
        public int idealWidth = 640, idealHeight = 480, minWidth, minHeight, maxWidth, maxHeight;
        public string videoDeviceName;
    }

    public class PeerConnectionInterface
    {
        public class RTCOfferAnswerOptions
        {
            public int offer_to_receive_audio, offer_to_receive_video;
        }
    }

    public class RTCVideoFrame(int width, int height, int number)
    {
        public int GetWidth()
        {
            return width;
        }

        public int GetHeight()
        {
            return height;
        }

        public int GetByteSize32Bit()
        {
            return width * height * 4;
        }

        public void GetImageDataABGR(byte[] buffer, uint size)
        {
            // Fills the buffer with the frame number instead of copying pixels, unlike a real
            // video frame.
            Array.Fill(buffer, (byte)number, 0, (int)size);
        }
    }

    public class RTCMediaStream : IDisposable
    {
        public Action<RTCVideoFrame> OnFrame;
        internal Action<RTCVideoFrame> mReceivers;
        internal Timer mCamera;

        internal void Deliver(RTCVideoFrame frame)
        {
            OnFrame?.Invoke(frame);
            mReceivers?.Invoke(frame);
        }

        public void Dispose()
        {
            mCamera?.Dispose();
        }
    }

    public class PeerConnectionFactory
    {
        const string Camera = "Stand-in camera";
        bool mUseMedia;

        public PeerConnectionFactory(bool useMedia)
        {
            mUseMedia = useMedia;
        }

        public string[] GetVideoDevices()
        {
            return new[] { Camera };
        }

        public RTCMediaStream CreateMediaStream(MediaConstraints constraints)
        {
            if (!mUseMedia || constraints.videoDeviceName is not (null or Camera))
            {
                return null;
            }
            RTCMediaStream stream = new RTCMediaStream();
            int number = 0;
            if (constraints.video)
            {
                stream.mCamera = new Timer(_ => stream.Deliver(new RTCVideoFrame(constraints.idealWidth, constraints.idealHeight, number++)), null, 0, 30);
            }
            return stream;
        }

        public PeerConnection CreatePeerConnection(string[] iceServers)
        {
            // The ICE server list is ignored here; a real WebRTC peer connection uses it to find
            // routes to the other peer, while this stub links peers only inside one process.
            return new PeerConnection();
        }
    }

    public class PeerConnection : IDisposable
    {
        static Dictionary<string, PeerConnection> sPeers = new Dictionary<string, PeerConnection>();

        string mId = Guid.NewGuid().ToString();
        List<RTCMediaStream> mStreams = new List<RTCMediaStream>();

        public Action<RTCMediaStream> OnAddStream;
        public bool IsConnected;

        public void AddStream(RTCMediaStream stream)
        {
            mStreams.Add(stream);
        }

        public string CreateOffer(PeerConnectionInterface.RTCOfferAnswerOptions options)
        {
            sPeers[mId] = this;
            return mId;
        }

        public string CreateAnswer(string offer)
        {
            ConnectTo(sPeers[offer]);
            return CreateOffer(null);
        }

        public void SetRemoteDescription(string answer)
        {
            ConnectTo(sPeers[answer]);
        }

        void ConnectTo(PeerConnection other)
        {
            RTCMediaStream stream = new RTCMediaStream();
            foreach (RTCMediaStream sent in other.mStreams)
            {
                sent.mReceivers += stream.Deliver;
            }
            IsConnected = true;
            OnAddStream?.Invoke(stream);
        }

        public void Dispose()
        {
            sPeers.Remove(mId);
        }
    }
}
