/*
 * Media network contract: signaling commands, Update and Dequeue polling of events, media
 * configuration with state and error, and frame polling per connection.
 */
using Braterel.Net;

namespace Braterel.Media
{
    public interface IMediaNetwork
    {
        void StartServer(string address);
        void Connect(string address);
        void Update();
        bool Dequeue(out NetworkEvent evt);
        void Configure(MediaConfig config);
        MediaConfigurationState GetConfigurationState();
        string GetConfigurationError();
        void ResetConfiguration();
        RawFrame TryGetFrame(ConnectionId id);
    }
}
