// Stand-in for the signaling server: each client gets its own LocalNetwork of this process.
using System.Text.Json;
using Braterel.Net;
using WebSocketSharp;
using WebSocketSharp.Server;

public class SignalingServer : WebSocketBehavior
{
    static object sLock = new object();

    LocalNetwork mNetwork = new LocalNetwork();

    public static void Start(string url)
    {
        WebSocketServer server = new WebSocketServer(url);
        server.AddWebSocketService<SignalingServer>("/");
        server.Start();
    }

    protected override void OnMessage(MessageEventArgs e)
    {
        lock (sLock)
        {
            NetworkEvent evt = JsonSerializer.Deserialize<NetworkEvent>(e.Data);
            if (evt.Type == NetEventType.ServerInitialized)
            {
                mNetwork.StartServer(evt.Info);
            }
            else if (evt.Type == NetEventType.NewConnection)
            {
                mNetwork.Connect(evt.Info);
            }
            else
            {
                mNetwork.SendData(evt.ConnectionId, evt.Info);
            }
            SendEvents();
        }
    }

    protected override void OnClose(CloseEventArgs e)
    {
        lock (sLock)
        {
            mNetwork.Dispose();
            SendEvents();
        }
    }

    void SendEvents()
    {
        foreach (SignalingServer client in Sessions.Sessions)
        {
            NetworkEvent evt;
            while (client.mNetwork.Dequeue(out evt))
            {
                client.Send(JsonSerializer.Serialize(evt));
            }
        }
    }
}
