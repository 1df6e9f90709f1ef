// Stand-in for Photon Chat's ChatClient: a client of the chat relay of the server stand-in
// (stubs/GameServer/ChatRelay.cs), at the address the environment variable GAME_CHAT_ADDRESS names
// (host:port, default 127.0.0.1:8643). The connection runs on a thread of its own; what the relay
// sends (connected, friends' statuses, private messages, the end of the connection) reaches the
// listener in Service() calls, as in Photon Chat. Messages travel as JSON: a dictionary comes back as
// a SimpleJson JsonObject.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using SimpleJson;

namespace ExitGames.Client.Photon.Chat
{
	public interface IChatClientListener
	{
		void OnConnected();
		void OnDisconnected();
		void OnPrivateMessage(string sender, object message, string channelName);
		void OnStatusUpdate(string user, int status, bool gotMessage, object message);
	}

	public class ChatClient
	{
		/// <summary>One connection to the relay; null in Events marks its end.</summary>
		class Link
		{
			public readonly TcpClient Socket = new TcpClient();
			public readonly ConcurrentQueue<JsonObject> Events = new ConcurrentQueue<JsonObject>();
			public StreamWriter Writer;
		}

		readonly IChatClientListener m_Listener;
		Link m_Link;

		public ChatClient(IChatClientListener listener) { m_Listener = listener; }

		public string UserId { get; private set; }
		public bool CanChat { get; private set; }

		static string Address
		{
			get
			{
				string address = Environment.GetEnvironmentVariable("GAME_CHAT_ADDRESS");
				return string.IsNullOrEmpty(address) ? "127.0.0.1:8643" : address;
			}
		}

		/// <summary>A connection still open is dropped without a disconnect callback.</summary>
		public bool Connect(string appId, string appVersion, string userId)
		{
			if (m_Link != null)
			{
				Close(m_Link);
			}
			UserId = userId;
			CanChat = false;
			Link link = m_Link = new Link();
			string address = Address;
			new Thread(() => Receive(link, address, userId)) { IsBackground = true }.Start();
			return true;
		}

		static void Receive(Link link, string address, string userId)
		{
			try
			{
				int colon = address.LastIndexOf(':');
				link.Socket.Connect(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)));
				link.Writer = new StreamWriter(link.Socket.GetStream()) { AutoFlush = true };
				Write(link, new JsonObject { { "op", "user" }, { "user", userId } });
				var reader = new StreamReader(link.Socket.GetStream());
				for (string line; (line = reader.ReadLine()) != null; )
				{
					link.Events.Enqueue((JsonObject)SimpleJson.SimpleJson.DeserializeObject(line));
				}
			}
			catch (Exception) { }
			link.Events.Enqueue(null);
		}

		/// <summary>The listener hears of a disconnect in a later Service() call.</summary>
		public void Disconnect()
		{
			CanChat = false;
			if (m_Link != null)
			{
				Close(m_Link);
			}
		}

		/// <summary>A shutdown first, so that the relay hears of it while the receiving thread still reads.</summary>
		static void Close(Link link)
		{
			try { link.Socket.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
			link.Socket.Close();
		}

		public void Service()
		{
			JsonObject e;
			while (m_Link != null && m_Link.Events.TryDequeue(out e))
			{
				if (null == e)
				{
					m_Link = null;
					CanChat = false;
					m_Listener.OnDisconnected();
				}
				else if ((string)e["ev"] == "connected")
				{
					CanChat = true;
					m_Listener.OnConnected();
				}
				else if ((string)e["ev"] == "status")
				{
					m_Listener.OnStatusUpdate((string)e["user"], Convert.ToInt32(e["status"]), false, null);
				}
				else if ((string)e["ev"] == "msg")
				{
					m_Listener.OnPrivateMessage((string)e["from"], e["msg"], e["from"] + ":" + UserId);
				}
			}
		}

		public bool SendPrivateMessage(string target, object message)
		{
			return Send(new JsonObject { { "op", "msg" }, { "to", target }, { "msg", message } });
		}

		public bool SetOnlineStatus(int status)
		{
			return Send(new JsonObject { { "op", "status" }, { "status", status } });
		}

		public bool AddFriends(string[] friends)
		{
			return Send(new JsonObject { { "op", "add" }, { "friends", friends } });
		}

		public bool RemoveFriends(string[] friends)
		{
			return Send(new JsonObject { { "op", "remove" }, { "friends", friends } });
		}

		bool Send(JsonObject operation)
		{
			return CanChat && Write(m_Link, operation);
		}

		static bool Write(Link link, JsonObject operation)
		{
			try
			{
				lock (link)
				{
					link.Writer.WriteLine(SimpleJson.SimpleJson.SerializeObject(operation));
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
