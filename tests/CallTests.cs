using System;
using System.Threading;
using Braterel.Media;
using Braterel.Media.Native;
using Braterel.Net;
using Xunit;

public class CallTests
{
    static CallTests()
    {
        SignalingServer.Start("ws://127.0.0.1:12776");
    }

    static T Wait<T>(IMediaNetwork network, IMediaNetwork other, Func<T> poll) where T : class
    {
        for (int i = 0; i < 500; i++)
        {
            network.Update();
            other.Update();
            T result = poll();
            if (result != null)
            {
                return result;
            }
            Thread.Sleep(10);
        }
        throw new TimeoutException();
    }

    static NetworkEvent Next(IMediaNetwork network, IMediaNetwork other)
    {
        return Wait(network, other, () => network.Dequeue(out NetworkEvent evt) ? evt : null);
    }

    static void AssertFramesChange(IMediaNetwork network, ConnectionId id, int width, IMediaNetwork other)
    {
        RawFrame frame = Wait(network, other, () => network.TryGetFrame(id));
        Assert.Equal((width, width * 3 / 4, width * width * 3), (frame.Width, frame.Height, frame.Buffer.Length));
        byte first = frame.Buffer[0];
        Assert.NotEqual(first, Wait(network, other, () => network.TryGetFrame(id)).Buffer[0]);
    }

    [Theory]
    [InlineData("")]
    [InlineData("ws://127.0.0.1:12776")]
    public void CallsConnectShowFramesAndHangUp(string url)
    {
        NativeWebRtcCallFactory factory = new NativeWebRtcCallFactory(), otherFactory = new NativeWebRtcCallFactory();
        Assert.Equal(new[] { "Stand-in camera" }, factory.GetVideoDevices());
        NetworkConfig config = new NetworkConfig { SignalingUrl = url };
        IMediaNetwork a = factory.Create(config).Network, c = otherFactory.Create(config).Network;
        ICall callB = factory.Create(config);
        IMediaNetwork b = callB.Network;

        c.Configure(new MediaConfig { Video = true, VideoDeviceName = "missing" });
        Assert.Equal(MediaConfigurationState.Failed, c.GetConfigurationState());
        Assert.NotNull(c.GetConfigurationError());
        c.ResetConfiguration();
        Assert.Equal((MediaConfigurationState.None, null), (c.GetConfigurationState(), c.GetConfigurationError()));
        a.Configure(new MediaConfig { Video = true, IdealWidth = 320, IdealHeight = 240 });
        b.Configure(new MediaConfig { Video = true, IdealWidth = 160, IdealHeight = 120 });
        Assert.Equal(MediaConfigurationState.Successful, a.GetConfigurationState());
        AssertFramesChange(a, ConnectionId.INVALID, 320, b);

        a.StartServer("room");
        Assert.Equal(NetEventType.ServerInitialized, Next(a, b).Type);
        c.StartServer("room");
        Assert.Equal(NetEventType.ServerInitFailed, Next(c, a).Type);
        c.Connect("nobody");
        Assert.Equal(NetEventType.ConnectionFailed, Next(c, a).Type);

        b.Connect("room");
        NetworkEvent connected = Next(a, b);
        Assert.Equal(NetEventType.NewConnection, connected.Type);
        Assert.Equal(connected, Next(b, a));
        ConnectionId id = connected.ConnectionId;
        AssertFramesChange(a, id, 160, b);
        AssertFramesChange(b, id, 320, a);

        callB.Dispose();
        Assert.Equal(connected with { Type = NetEventType.Disconnected }, Next(a, c));
        Assert.Null(a.TryGetFrame(id));
        c.Connect("room");
        id = Next(c, a).ConnectionId;
        Assert.Equal(NetEventType.NewConnection, Next(a, c).Type);
        otherFactory.Dispose();
        Assert.Equal(new NetworkEvent(NetEventType.Disconnected, id, ""), Next(a, a));
        factory.Dispose();
    }
}
