// Stand-in for the signaling server: each client gets its own LocalNetwork of this process.
using System.Collections.Generic;
using System.Text.Json;
using Braterel.Net;
using WebSocketSharp;
using WebSocketSharp.Server;

public class SignalingServer : WebSocketBehavior
{
    static object sLock = new object();
    static List<SignalingServer> sClients = new List<SignalingServer>();

    LocalNetwork mNetwork = new LocalNetwork();

    public static void Start(string url)
    {
        WebSocketServer server = new WebSocketServer(url);
        server.AddWebSocketService<SignalingServer>("/");
        server.Start();
    }

    protected override void OnOpen()
    {
        lock (sLock)
        {
            sClients.Add(this);
        }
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
            sClients.Remove(this);
            mNetwork.Dispose();
            SendEvents();
        }
    }

    static void SendEvents()
    {
        foreach (SignalingServer client in sClients)
        {
            NetworkEvent evt;
            while (client.mNetwork.Dequeue(out evt))
            {
                client.Send(JsonSerializer.Serialize(evt));
            }
        }
    }
}
