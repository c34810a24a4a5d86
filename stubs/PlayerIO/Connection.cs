// Stand-in for Player.IO's Connection to a joined room. Send hands the message to the in-process
// lobby stand-in; its replies (and pushes) come back through OnMessage on a later frame. A dropped
// connection raises OnDisconnect on a later frame.
using System;
using PlayerIOClient.Server;

namespace PlayerIOClient
{
	public class Connection
	{
		readonly GameServer server;
		internal readonly ServerSession Session;
		bool connected = true;

		public event MessageReceivedEventHandler OnMessage;
		public event DisconnectEventHandler OnDisconnect;

		public bool Connected
		{
			get { return connected; }
		}

		internal Connection(GameServer server)
		{
			this.server = server;
			Session = new ServerSession(this);
			PlayerIO.OpenConnections.Add(this);
		}

		public void Send(Message message)
		{
			if (!connected)
			{
				return;
			}
			server.Handle(Session, message);
		}

		public void Send(string type, params object[] parameters)
		{
			Send(Message.Create(type, parameters));
		}

		public void Disconnect()
		{
			Drop("Disconnected by the client");
		}

		internal void Drop(string reason)
		{
			if (!connected)
			{
				return;
			}
			connected = false;
			PlayerIO.OpenConnections.Remove(this);
			server.SessionClosed(Session);
			NetworkDispatcher.Post(() => { if (OnDisconnect != null) OnDisconnect(this, reason); });
		}

		/// <summary>Called by the lobby stand-in: the message reaches OnMessage on a later frame.</summary>
		internal void Deliver(Message message)
		{
			NetworkDispatcher.Post(() =>
			{
				if (connected && OnMessage != null)
				{
					OnMessage(this, message);
				}
			});
		}
	}
}
