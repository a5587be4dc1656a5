/*
 * Drives two calls end to end, once with an empty signaling URL and once through a local WebSocket
 * signaling server: configuration failure and reset, local camera frames, address conflicts, a
 * failed and a successful connection, frames in both directions, and disconnect on hang-up. Each
 * wait pumps both networks it is given, since signaling between them only advances when each side
 * updates.
 */
using System;
using System.Threading;
using Braterel.Media;
using Braterel.Media.Native;
using Braterel.Net;
using Xunit;
using static Braterel.Net.NetEventType;

public class CallTests
{
    /// <summary>
    /// The static constructor starts the signaling server once for both theory cases.
    /// </summary>
    static CallTests()
    {
        SignalingServer.Start("ws://127.0.0.1:12776");
    }

    static T Wait<T>(IMediaNetwork network, IMediaNetwork other, Func<T> poll)
    {
        T result = default;
        // Polls on every spin for up to 5000 ms and fails the test if the result stays null.
        Assert.True(SpinWait.SpinUntil(() => { network.Update(); other.Update(); result = poll(); return result != null; }, 5000));
        return result;
    }

    static NetworkEvent Next(IMediaNetwork network, IMediaNetwork other)
    {
        return Wait(network, other, () => network.Dequeue(out NetworkEvent evt) ? evt : null);
    }

    static void AssertFrames(IMediaNetwork network, ConnectionId id, int width, IMediaNetwork other)
    {
        RawFrame frame = Wait(network, other, () => network.TryGetFrame(id));
        byte first = frame.Buffer[0];
        // Height is three quarters of width and frames hold 4 bytes per pixel, so width 320 gives
        // 320x240 and 307200 bytes, which equals 320*320*3.
        Assert.Equal((width, width * 3 / 4, width * width * 3), (frame.Width, frame.Height, frame.Buffer.Length));
        // A later frame must carry a different first byte, showing that frames keep arriving.
        Assert.NotEqual(first, Wait(network, other, () => network.TryGetFrame(id)).Buffer[0]);
    }

    [Theory]
    [InlineData("")]
    [InlineData("ws://127.0.0.1:12776")]
    public void CallsConnectShowFramesAndHangUp(string url)
    {
        NativeWebRtcCallFactory factory = new NativeWebRtcCallFactory(), otherFactory = new NativeWebRtcCallFactory();
        Assert.Equal(new[] { "Stand-in camera" }, factory.GetVideoDevices());
        IMediaNetwork a = factory.Create(new NetworkConfig { SignalingUrl = url }).Network;
        IMediaNetwork b = otherFactory.Create(new NetworkConfig { SignalingUrl = url }).Network;
        a.Configure(new MediaConfig { Video = true, VideoDeviceName = "missing" });
        Assert.Equal((MediaConfigurationState.Failed, true), (a.GetConfigurationState(), a.GetConfigurationError() != null));
        a.ResetConfiguration();
        Assert.Equal((MediaConfigurationState.None, null), (a.GetConfigurationState(), a.GetConfigurationError()));
        a.Configure(new MediaConfig { Video = true, IdealWidth = 320, IdealHeight = 240 });
        b.Configure(new MediaConfig { Video = true, IdealWidth = 160, IdealHeight = 120 });
        Assert.Equal(MediaConfigurationState.Successful, a.GetConfigurationState());
        // ConnectionId.INVALID reads this network's own camera.
        AssertFrames(a, ConnectionId.INVALID, 320, b);

        a.StartServer("room");
        Assert.Equal(ServerInitialized, Next(a, b).Type);
        b.StartServer("room");
        Assert.Equal(ServerInitFailed, Next(b, a).Type);
        b.Connect("nobody");
        Assert.Equal(ConnectionFailed, Next(b, a).Type);
        b.Connect("room");
        NetworkEvent connected = Next(a, b);
        Assert.Equal(NewConnection, connected.Type);
        // Both sides report an equal event: the same id and empty Info.
        Assert.Equal(connected, Next(b, a));
        AssertFrames(a, connected.ConnectionId, 160, b);
        AssertFrames(b, connected.ConnectionId, 320, a);

        otherFactory.Dispose();
        // Hanging up b reaches a as Disconnected for the same id, so only a needs updating.
        Assert.Equal(connected with { Type = Disconnected }, Next(a, a));
        Assert.Null(a.TryGetFrame(connected.ConnectionId));
        factory.Dispose();
    }
}
