/*
 * Adds local capture and per-connection frame access to the native WebRTC network. Configure turns
 * a MediaConfig into MediaConstraints, creates a local stream whose frames feed a local
 * FrameBuffer, and records the result as a state plus error text that callers poll. Peers created
 * later through CreatePeer get the current local stream attached, and TryGetFrame serves either
 * the local buffer or a MediaPeer's remote buffer. The local stream is disposed on each
 * reconfigure and on dispose.
 */
using Braterel.Net;
using Braterel.Net.Native;
using WebRtcCSharp;
using Braterel.Media;
using Braterel.Common;

namespace Braterel.Media.Native
{
    public class NativeMediaNetwork : NativeWebRtcNetwork, IMediaNetwork
    {
        MediaConfig mConfig;
        RTCMediaStream mLocalStream;
        /// <summary>
        /// Created once and reused by every local stream that Configure creates.
        /// </summary>
        FrameBuffer mLocalFrameBuffer = new FrameBuffer();

        MediaConfigurationState mConfigurationState;
        string mConfigurationError;

        public NativeMediaNetwork(SignalingConfig signalingConfig, string[] urls, NativeWebRtcNetworkFactory factory)
            :base(signalingConfig, urls, factory)
        {
            mConfigurationState = MediaConfigurationState.None;
        }

        public void Configure(MediaConfig config)
        {
            // Any earlier local stream is released first, so each Configure call starts without
            // one.
            DisposeLocalStream();
            mConfig = config;
            mConfigurationState = MediaConfigurationState.InProgress;

            bool failed = false;
            // With neither audio nor video requested, no stream is created, mLocalStream stays
            // null and the state still becomes Successful.
            if ( config.Audio || config.Video)
            {
                mLocalStream = Factory.NativeFactory.CreateMediaStream(ConfigToConstraints(config));
                if (mLocalStream != null)
                {
                    mLocalStream.OnFrame = mLocalFrameBuffer.OnFrame;
                }
                else
                {
                    // A null stream from the native factory is the only case treated as failure.
                    failed = true;
                }
            }

            if (failed)
            {
                SLog.L("MediaConfigurationState.Failed");
                // The error text is set only here; a later successful Configure does not clear it,
                // only ResetConfiguration does.
                mConfigurationState = MediaConfigurationState.Failed;
                mConfigurationError = "Failed to create a local media stream. No audio or video device found that satisfies the given configuration.";
            }
            else
            {
                SLog.L("MediaConfigurationState.Successful");
                mConfigurationState = MediaConfigurationState.Successful;

            }
        }

        public MediaConfigurationState GetConfigurationState()
        {
            return mConfigurationState;
        }

        public string GetConfigurationError()
        {
            return mConfigurationError;
        }

        /// <summary>
        /// Returns the state to None without touching the local stream, so a caller can tell a new
        /// Configure result from the old one.
        /// </summary>
        public void ResetConfiguration()
        {
            mConfigurationError = null;
            mConfigurationState = MediaConfigurationState.None;
        }

        private MediaConstraints ConfigToConstraints(MediaConfig config)
        {
            MediaConstraints constraints = new MediaConstraints();
            constraints.audio = config.Audio;
            constraints.video = config.Video;
            // -1 means unset for every size field; for example IdealWidth 1280 with MinWidth -1
            // sets only idealWidth and leaves minWidth at the MediaConstraints default.
            if (config.IdealWidth != -1)
            {
                constraints.idealWidth = config.IdealWidth;
            }
            if (config.IdealHeight != -1)
            {
                constraints.idealHeight = config.IdealHeight;
            }
            if (config.MinWidth != -1)
            {
                constraints.minWidth = config.MinWidth;
            }
            if (config.MinHeight != -1)
            {
                constraints.minHeight = config.MinHeight;
            }
            if (config.MaxWidth != -1)
            {
                constraints.maxWidth = config.MaxWidth;
            }
            if (config.MaxHeight != -1)
            {
                constraints.maxHeight = config.MaxHeight;
            }

            // A null name leaves device choice to the native factory.
            if (config.VideoDeviceName != null)
            {
                constraints.videoDeviceName = config.VideoDeviceName;
            }
            return constraints;
        }

        protected override WebRtcDataPeer CreatePeer(ConnectionId peerId, string[] urls, NativeWebRtcNetworkFactory factory)
        {
            MediaPeer peer = new MediaPeer(peerId, urls, factory);
            // Only peers created after a Configure that produced a stream get it, and it is added
            // once, at construction.
            if (mLocalStream != null)
            {
                peer.AddLocalStream(mLocalStream);
            }
            return peer;
        }

        public RawFrame TryGetFrame(ConnectionId id)
        {
            // ConnectionId.INVALID selects the local capture buffer instead of a peer.
            if (id == ConnectionId.INVALID)
            {
                if (mLocalFrameBuffer != null)
                {
                    return mLocalFrameBuffer.TryGetFrame();
                }
            }
            else
            {
                WebRtcDataPeer peer;
                // Unknown ids and peers that are not MediaPeer give null, the same result as no
                // new frame.
                if (IdToConnection.TryGetValue(id, out peer))
                {
                    MediaPeer media = peer as MediaPeer;
                    if (media != null)
                    {
                        return media.TryGetRemoteFrame();
                    }
                }
            }
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            // The base network is disposed first, then the local stream it was feeding to peers.
            base.Dispose(disposing);

            if (disposing)
            {
                DisposeLocalStream();
            }
        }

        void DisposeLocalStream()
        {
            if (mLocalStream != null)
            {
                mLocalStream.Dispose();
                mLocalStream = null;
            }
        }
    }
}
