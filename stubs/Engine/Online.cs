// Stand-in for the game's engine, which is not available: Xbox LIVE and System Link are replaced by
// a session that lives in this process. This console can host one or join one that the data file
// lists; what is sent is written on the screen, and other consoles' gamers and messages exist only
// where a test adds them through AddRemotePlayer and ReceiveMessage.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine.Online
{
	public interface IPlayer
	{
		byte Id { get; }
		string Name { get; }
		bool IsLocal { get; }
		bool IsHost { get; }
		object CustomData { get; set; }
	}

	public interface ISessionEventHandler
	{
		void OnMessageReceived( IPlayer sender, object message );
	}

	public interface ISession
	{
		bool IsHost { get; }
		IPlayer LocalPlayer { get; }
		IList<IPlayer> Players { get; }
		IPlayer GetPlayerById( byte id );
		void SendToAll( object message );
		void SendTo( IPlayer player, object message );
	}

	public class CPlayer : IPlayer
	{
		public byte Id { get; internal set; }
		public string Name { get; internal set; }
		public bool IsLocal { get; internal set; }
		public bool IsHost { get; internal set; }
		public object CustomData { get; set; }
	}

	/// <summary>
	/// A listed session of another console.
	/// </summary>
	public class CSessionInfo
	{
		public string HostName;
		public int Version;
		public int Players;
		public int MaxPlayers;
	}

	public class CSession : ISession
	{
		private List<IPlayer> mPlayers = new List<IPlayer>();
		private byte mNextId = 1;

		public bool IsHost { get; private set; }
		public IPlayer LocalPlayer { get; private set; }
		public IList<IPlayer> Players { get { return mPlayers; } }
		public int MaxPlayers { get; private set; }
		public ISessionEventHandler EventHandler { get; set; }

		/// <summary>
		/// A new session with the host first; when joining, the host is the other console.
		/// </summary>
		public CSession( string hostName, string localName, int maxPlayers )
		{
			MaxPlayers = maxPlayers;
			IsHost = hostName == null;
			if ( !IsHost ) AddRemotePlayer( hostName );
			LocalPlayer = AddPlayer( localName, true );
		}

		private IPlayer AddPlayer( string name, bool local )
		{
			if ( mPlayers.Count >= MaxPlayers ) return null;
			CPlayer player = new CPlayer { Id = mNextId, Name = name, IsLocal = local, IsHost = mNextId++ == 1 };
			mPlayers.Add( player );
			return player;
		}

		/// <summary>
		/// A gamer of another console joins; null when the session is full.
		/// </summary>
		public IPlayer AddRemotePlayer( string name ) { return AddPlayer( name, false ); }

		public IPlayer GetPlayerById( byte id )
		{
			return mPlayers.FirstOrDefault( p => p.Id == id );
		}

		/// <summary>
		/// A message from another console reaches this one's event handler.
		/// </summary>
		public void ReceiveMessage( IPlayer sender, object message )
		{
			if ( EventHandler != null ) EventHandler.OnMessageReceived( sender, message );
		}

		public void SendToAll( object message ) { Send( "all players", message ); }

		public void SendTo( IPlayer player, object message ) { Send( player.Name, message ); }

		private void Send( string to, object message )
		{
			string text = message.GetType().Name + string.Concat( message.GetType().GetProperties()
				.Select( p => " " + p.Name + "=" + p.GetValue( message, null ) ) );
			API.SessionManager.Sent["Sent to " + to + ": " + message.GetType().Name] = "Sent to " + to + ": " + text;
		}
	}
}

namespace Engine.Online.API
{
	public class SessionManager
	{
		internal static Dictionary<string, string> Sent = new Dictionary<string, string>();

		public static ISession Session { get { return CurrentSession; } }
		public static CSession CurrentSession { get; private set; }
		public static List<CSessionInfo> AvailableSessions { get; private set; }

		internal static void Reset( IEnumerable<CSessionInfo> available )
		{
			CurrentSession = null;
			AvailableSessions = available.ToList();
			Sent.Clear();
		}

		public static CSession Host( string localName, int maxPlayers )
		{
			CurrentSession = new CSession( null, localName, maxPlayers );
			return CurrentSession;
		}

		public static CSession Join( CSessionInfo info, string localName )
		{
			CurrentSession = new CSession( info.HostName, localName, info.MaxPlayers );
			return CurrentSession;
		}

		/// <summary>
		/// What was sent since the last call, the latest of each kind.
		/// </summary>
		public static IEnumerable<string> TakeSent()
		{
			List<string> sent = Sent.Values.ToList();
			Sent.Clear();
			return sent;
		}
	}
}
