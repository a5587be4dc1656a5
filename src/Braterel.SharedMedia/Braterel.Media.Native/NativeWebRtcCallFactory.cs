/*
 * Owns one native network factory, initialized at construction and shared by every call it
 * creates, and keeps a list of live calls. Each call removes itself through OnCallDisposed when
 * disposed, and disposing the factory disposes any remaining calls before the network factory.
 */
using Braterel.Net;
using Braterel.Net.Native;
using System;
using System.Collections.Generic;
using System.Linq;
using WebRtcCSharp;

namespace Braterel.Media.Native
{
    /// <summary>
    /// Factory to create calls that use video and audio.
    /// </summary>
    public class NativeWebRtcCallFactory : ICallFactory, IDisposable
    {
        private NativeWebRtcNetworkFactory mNetworkFactory;
        internal NativeWebRtcNetworkFactory NetworkFactory
        {
            get
            {
                return mNetworkFactory;
            }
        }
        List<NativeWebRtcCall> mCall = new List<NativeWebRtcCall>();
        public NativeWebRtcCallFactory()
        {
            mNetworkFactory = new NativeWebRtcNetworkFactory();
            // Done in the constructor because calls read NetworkFactory while being constructed in
            // Create.
            mNetworkFactory.Initialize(true);
        }

        public string[] GetVideoDevices()
        {
            // Device names come from the native factory and are copied into a new array.
            return mNetworkFactory.NativeFactory.GetVideoDevices().ToArray();
        }

        public ICall Create(NetworkConfig config = null)
        {
            NativeWebRtcCall call = new NativeWebRtcCall(this, config);
            // Tracked so Dispose can close calls the owner never disposed.
            mCall.Add(call);
            return call;
        }

        internal void OnCallDisposed(NativeWebRtcCall call)
        {
            mCall.Remove(call);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The list is copied before looping because each call.Dispose calls OnCallDisposed,
            // which removes it from mCall during the loop.
            if (disposing)
            {
                //dispose open calls
                foreach (var call in mCall.ToArray())
                {
                    call.Dispose();
                }

                // Released after the calls, so no call outlives the factory it was built from.
                if (mNetworkFactory != null)
                {
                    mNetworkFactory.Dispose();
                    mNetworkFactory = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
