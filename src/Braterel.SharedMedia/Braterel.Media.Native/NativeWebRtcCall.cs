/*
 * Builds the media network for a call at construction, choosing in-process or websocket signaling
 * from the config, and on dispose tears down that network and unregisters from the factory that
 * created it.
 */
using Braterel.Net;
using Braterel.Net.Native;
using System;

namespace Braterel.Media.Native
{
    public class NativeWebRtcCall : AWebRtcCall
    {
        NativeWebRtcCallFactory mFactory;
        public NativeWebRtcCall(NativeWebRtcCallFactory factory, NetworkConfig config = null)
            : base(config)
        {
            mFactory = factory;
            // mFactory must be assigned before this, because CreateNetwork reads its
            // NetworkFactory.
            Initialize(CreateNetwork());
        }
        protected IMediaNetwork CreateNetwork()
        {
            string[] iceServers = mNetworkConfig.GetIceServersOrDefault();
            
            IBasicNetwork signaling;
            // An empty or null signaling URL gives a LocalNetwork; any other value is used as a
            // websocket address.
            if (string.IsNullOrEmpty(mNetworkConfig.SignalingUrl))
            {
                signaling = new LocalNetwork();
            }
            else
            {
                signaling = new WebsocketNetwork(mNetworkConfig.SignalingUrl);
            }

            return new NativeMediaNetwork(
                new SignalingConfig(signaling),
                iceServers,
                mFactory.NetworkFactory);
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (mNetwork != null)
                {
                    ((IDisposable)mNetwork).Dispose();
                }
                // Cleared after disposal so a repeated Dispose skips the network.
                mNetwork = null;

                if (mFactory != null)
                {
                    // Removes this call from the factory's list so the factory will not dispose it
                    // again.
                    mFactory.OnCallDisposed(this);
                }
                mFactory = null;
            }
        }
    }
}
