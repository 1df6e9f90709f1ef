// Stand-in for Photon Chat's ChatClient: one local client, no chat server. Connect succeeds in the
// first Service() call of a later frame. No other client exists, so private messages and status
// updates reach nobody and subscribed friends stay offline (no status update ever arrives).
using UnityEngine;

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
		readonly IChatClientListener m_Listener;
		int m_ConnectFrame = -1;
		bool m_DisconnectPending;

		public ChatClient(IChatClientListener listener) { m_Listener = listener; }

		public string UserId { get; private set; }
		public bool CanChat { get; private set; }

		public bool Connect(string appId, string appVersion, string userId)
		{
			UserId = userId;
			CanChat = false;
			m_ConnectFrame = Time.frameCount;
			return true;
		}

		/// <summary>The listener hears of a disconnect in the next Service() call.</summary>
		public void Disconnect()
		{
			m_DisconnectPending = CanChat || m_ConnectFrame >= 0;
			CanChat = false;
			m_ConnectFrame = -1;
		}

		public void Service()
		{
			if (m_ConnectFrame >= 0 && Time.frameCount > m_ConnectFrame)
			{
				m_ConnectFrame = -1;
				CanChat = true;
				m_Listener.OnConnected();
			}
			else if (m_DisconnectPending)
			{
				m_DisconnectPending = false;
				m_Listener.OnDisconnected();
			}
		}

		public bool SendPrivateMessage(string target, object message) { return CanChat; }
		public bool SetOnlineStatus(int status) { return CanChat; }
		public bool AddFriends(string[] friends) { return CanChat; }
		public bool RemoveFriends(string[] friends) { return CanChat; }
	}
}
