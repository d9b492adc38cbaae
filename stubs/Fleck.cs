// Stand-in for Fleck: only what MainWindow calls. The WebSocket work is handed on to websocket-sharp.
using System;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Fleck
{
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        void Send(string message);
    }

    public class WebSocketServer
    {
        private readonly WebSocketSharp.Server.WebSocketServer server;

        public WebSocketServer(string location)
        {
            server = new WebSocketSharp.Server.WebSocketServer(location);
        }

        public void Start(Action<IWebSocketConnection> config)
        {
            server.AddWebSocketService<Behavior>("/", behavior => config(behavior.Connection));
            server.Start();
        }

        private class Behavior : WebSocketBehavior
        {
            public Behavior()
            {
                Connection = new WebSocketConnection(this);
            }

            public WebSocketConnection Connection { get; }

            protected override void OnOpen()
            {
                // Unset handlers throw here; Fleck defaults them to no-ops.
                Connection.OnOpen();
            }

            protected override void OnClose(CloseEventArgs e)
            {
                Connection.OnClose();
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                // Binary frames are dropped, unlike Fleck's OnBinary.
                if (e.IsText)
                {
                    Connection.OnMessage(e.Data);
                }
            }

            public class WebSocketConnection : IWebSocketConnection
            {
                private readonly Behavior behavior;

                public WebSocketConnection(Behavior behavior)
                {
                    this.behavior = behavior;
                }

                public Action OnOpen { get; set; }
                public Action OnClose { get; set; }
                public Action<string> OnMessage { get; set; }

                public void Send(string message)
                {
                    behavior.Send(message);
                }
            }
        }
    }
}
