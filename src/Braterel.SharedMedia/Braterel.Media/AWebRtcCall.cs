/*
 * Base for calls: the constructor keeps the given NetworkConfig, or a default one when it is null,
 * and a subclass supplies the media network through Initialize, so Network stays null until then.
 */
namespace Braterel.Media
{
    public abstract class AWebRtcCall : ICall
    {
        protected NetworkConfig mNetworkConfig;
        protected IMediaNetwork mNetwork;

        public IMediaNetwork Network
        {
            get
            {
                return mNetwork;
            }
        }

        protected AWebRtcCall(NetworkConfig config)
        {
            mNetworkConfig = config ?? new NetworkConfig();
        }

        protected void Initialize(IMediaNetwork network)
        {
            mNetwork = network;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
