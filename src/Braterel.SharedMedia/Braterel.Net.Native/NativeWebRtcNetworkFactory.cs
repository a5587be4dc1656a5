/*
 * Owns the native PeerConnectionFactory: Initialize must run before any peer is created, and
 * Dispose only drops the reference, leaving NativeFactory null.
 */
using System;
using WebRtcCSharp;

namespace Braterel.Net.Native
{
    public class NativeWebRtcNetworkFactory : IDisposable
    {
        public PeerConnectionFactory NativeFactory { get; private set; }

        public void Initialize(bool useMedia)
        {
            NativeFactory = new PeerConnectionFactory(useMedia);
        }

        public void Dispose()
        {
            NativeFactory = null;
        }
    }
}
