// The plain stand-in of the Photon Chat service, a second listener of the server stand-in's program:
// a TCP relay on 127.0.0.1 between the game's chat clients (stubs/Plugins/Photon/ChatClient.cs).
// Each line is a JSON object. A client first names its user ({"op":"user"}) and is answered
// {"ev":"connected"}; then "status" sets its online status, "add"/"remove" follow or drop friends
// (the followed ones' statuses come back at once, and each later change of theirs as
// {"ev":"status"}), "msg" sends a private message to a connected user ({"ev":"msg"}). A user whose
// connection ends is offline (status 0) to its followers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

public class ChatRelay
{
	class Client
	{
		public string User;
		public int Status;
		public StreamWriter Writer;
		public HashSet<string> Follows = new HashSet<string>();
	}

	TcpListener _Listener;
	readonly Dictionary<string, Client> _Users = new Dictionary<string, Client>();

	public void Start(int port)
	{
		_Listener = new TcpListener(IPAddress.Loopback, port);
		_Listener.Start();
		new Thread(Accept) { IsBackground = true }.Start();
	}

	void Accept()
	{
		while (true)
		{
			TcpClient socket;
			try { socket = _Listener.AcceptTcpClient(); } catch (Exception) { return; }
			new Thread(() => Serve(socket)) { IsBackground = true }.Start();
		}
	}

	void Serve(TcpClient socket)
	{
		var client = new Client { Writer = new StreamWriter(socket.GetStream()) { AutoFlush = true } };
		try
		{
			var reader = new StreamReader(socket.GetStream());
			for (string line; (line = reader.ReadLine()) != null; )
			{
				lock (_Users)
				{
					Handle(client, JsonNode.Parse(line).AsObject());
				}
			}
		}
		catch (Exception) { }
		lock (_Users)
		{
			// A newer connection of the same user stays.
			if (client.User != null && _Users.TryGetValue(client.User, out Client current) && current == client)
			{
				_Users.Remove(client.User);
				Tell(client.User, 0);
			}
		}
		socket.Close();
	}

	void Handle(Client client, JsonObject q)
	{
		string[] friends = q["friends"] is JsonArray list ? list.Select(f => (string)f).ToArray() : new string[0];
		switch ((string)q["op"])
		{
			case "user":
				client.User = (string)q["user"];
				_Users[client.User] = client;
				Send(client, new JsonObject { ["ev"] = "connected" });
				break;
			case "status":
				client.Status = (int)q["status"];
				Tell(client.User, client.Status);
				break;
			case "add":
				foreach (string friend in friends)
				{
					client.Follows.Add(friend);
					Send(client, Status(friend, _Users.TryGetValue(friend, out Client other) ? other.Status : 0));
				}
				break;
			case "remove":
				client.Follows.ExceptWith(friends);
				break;
			case "msg":
				if (_Users.TryGetValue((string)q["to"], out Client target))
				{
					Send(target, new JsonObject { ["ev"] = "msg", ["from"] = client.User, ["msg"] = q["msg"]?.DeepClone() });
				}
				break;
		}
	}

	/// <summary>The user's followers hear of its status.</summary>
	void Tell(string user, int status)
	{
		foreach (Client follower in _Users.Values.Where(c => c.Follows.Contains(user)))
		{
			Send(follower, Status(user, status));
		}
	}

	static JsonObject Status(string user, int status)
	{
		return new JsonObject { ["ev"] = "status", ["user"] = user, ["status"] = status };
	}

	static void Send(Client client, JsonObject message)
	{
		try { client.Writer.WriteLine(message.ToJsonString()); } catch (Exception) { }
	}
}
