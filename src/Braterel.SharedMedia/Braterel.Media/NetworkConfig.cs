/*
 * Signaling URL and ICE servers; a null server list falls back to one public STUN server, and an
 * empty one is kept.
 */
namespace Braterel.Media
{
    public class NetworkConfig
    {
        public string SignalingUrl { get; set; }
        public string[] IceServers { get; set; }

        public string[] GetIceServersOrDefault()
        {
            return IceServers ?? new[] { "stun:stun.l.google.com:19302" };
        }
    }
}
