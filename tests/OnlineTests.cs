/*
 * Plays multiplayer against the in-process session, which stands in for other consoles. The tests
 * add remote gamers with AddRemotePlayer, feed their messages through ReceiveMessage, and read
 * what this console sent from the screen's "Sent to" lines. In a hosted session the local player
 * gets Id 1, and remote players added later get 2, 3 and so on. When joining, the host is
 * Players[0] and the local player comes next. HostMatch gives a running match with Bravo as the
 * only other gamer.
 */
using Engine;
using Engine.Games.Action;
using Engine.Online;
using Xunit;

namespace TaskForce2.Tests
{
	public class OnlineTests : CGameTest
	{
		private static CSession Session { get { return Engine.API.SessionManager.CurrentSession; } }

		/// <summary>
		/// The game mode layer that the joined session is expected to use as its event handler.
		/// </summary>
		private static CGameMode Multiplayer { get { return (CGameMode) Layer( "MultiplayerGameMode" ); } }

		private IPlayer mBravo;

		/// <summary>
		/// Hosts from the sessions screen; Bravo joins from the other console with a soldier.
		/// </summary>
		private CLocalCharacter HostMatch( int bravoSoldier, params string[] setup )
		{
			Play( "Down", "A", "X" );
			mBravo = Session.AddRemotePlayer( "Bravo" );
			mBravo.CustomData = new CRemotePlayerProperties( bravoSoldier );
			Play( setup );
			Play( "A", "", "" );
			return (CLocalCharacter) Multiplayer.CharacterManager.LocalCharacter;
		}

		[Fact]
		public void SessionsScreenListsJoinsAndWarnsOfVersions()
		{
			Play( "Down", "A" );
			// Sessions come from the data file's list, each with host, player count, version and
			// status.
			Assert.Contains( "  > Session1: Bravo             2/6    v2     Open\n    Session2: Charlie", mScreen );
			Assert.Contains( "    DownArrow\n    Join\n    Back\n    Host\n    Refresh\n    ABXYButtons\n", mScreen );
			Assert.Contains( "> OlderVersionDialog", Play( "Down", "A" ) );
			Assert.Contains( "UpArrow", Play( "B", "Down" ) );
			Assert.Contains( "> NewerVersionDialog", Play( "A" ) );

			Engine.API.SessionManager.AvailableSessions.Clear();
			// After the list is emptied, Y refreshes it, so the Join item and the A button hint
			// are expected to disappear.
			Play( "B", "Y" );
			Assert.Contains( "Status: 0 sessions found", mScreen );
			Assert.Contains( "    Back\n    Host\n    Refresh\n    BXYButtons", mScreen );
			Assert.DoesNotContain( "Join", mScreen );

			Engine.API.SessionManager.AvailableSessions.Add( new CSessionInfo { HostName = "Bravo", Version = 2, Players = 1, MaxPlayers = 6 } );
			// Refreshing picks up the added session, and A joins it as a non-host.
			Play( "Y", "A" );
			Assert.False( Session.IsHost );
			Assert.Same( Multiplayer, Session.EventHandler );
			Assert.Contains( "> MultiplayerGameMode > MultiplayerMenu", mScreen );
		}

		[Fact]
		public void OtherConsoleKillsLocalPlayerAndLosesToTheClock()
		{
			CLocalCharacter player = HostMatch( 4, "Down", "Down", "Left", "Up", "Up" );
			Assert.Equal( 4, ( (CRemotePlayerProperties) mBravo.CustomData ).CharacterTemplateIndex );
			Assert.Equal( 0, ( (CRemotePlayerProperties) Session.LocalPlayer.CustomData ).CharacterTemplateIndex );
			Assert.Contains( "Bravo: (0.00, 0.00, -10.00) facing 180", mScreen );
			Assert.Contains( "Sent to all players: CPositionMessage", mScreen );
			Assert.Contains( "Sent to all players: CClockMessage", mScreen );
			// The setup lines leave the local player a limit of 100 damage, where single player
			// had 150.
			Assert.Equal( 100, player.MaxDamage );

			Play( "RightTrigger 1" );
			// A hit on Bravo is only reported to Bravo's console: ShooterId 1 is the host, and
			// Bravo's damage on this console stays 0.
			Assert.Contains( "Sent to Bravo: CPlayerDamageMessage ShooterId=1 DamagePoints=25", mScreen );
			Assert.Contains( "Bravo: (0.00, 0.00, -10.00) facing 180 None damage 0/", Play( "RightTrigger 0" ) );

			Session.ReceiveMessage( mBravo, new CPlayerDeadMessage( mBravo.Id, 1 ) );
			Assert.Contains( "Notification: You killed Bravo", Play( "" ) );
			Assert.Equal( 100, player.LevelScore );

			// Sixty damage stays below the limit of 100, and a second 60 reaches 120, which kills.
			Session.ReceiveMessage( mBravo, new CPlayerDamageMessage( mBravo.Id, 60, new TVector3( 0, 1.2f, 0 ) ) );
			Assert.False( player.IsDead );
			Session.ReceiveMessage( mBravo, new CPlayerDamageMessage( mBravo.Id, 60, new TVector3( 0, 1.2f, 0 ) ) );
			Play( "" );
			Assert.True( player.IsDead );
			Assert.Contains( "Sent to all players: CPlayerDeadMessage VictimId=1 KillerId=2", mScreen );
			Assert.Contains( "Notification: Bravo killed you", mScreen );
			Assert.Contains( "Pickup Ammo at (0.50, 0.70, 0.00)\n  Pickup Health at (0.00, 0.75, 0.50)", mScreen );
			// Dying is expected to cost 25 of the 100 scored for the kill on Bravo.
			Assert.Equal( 75, player.LevelScore );

			// Damage while dead is expected to leave the score alone. Charlie gets Id 3, and a
			// death message naming the unknown Id 9 is expected to add no new notification.
			Session.ReceiveMessage( mBravo, new CPlayerDamageMessage( mBravo.Id, 60, new TVector3( 0, 1.2f, 0 ) ) );
			Assert.Equal( 75, player.LevelScore );
			IPlayer charlie = Session.AddRemotePlayer( "Charlie" );
			Session.ReceiveMessage( mBravo, new CPlayerDeadMessage( charlie.Id, mBravo.Id ) );
			Assert.Contains( "Notification: Bravo killed Charlie", Play( "" ) );
			Session.ReceiveMessage( mBravo, new CPlayerDeadMessage( 9, mBravo.Id ) );
			Assert.Contains( "Notification: Bravo killed Charlie", Play( "" ) );

			// A respawn after 6 s is broadcast, and the remaining wait runs out the match clock.
			// Bravo's 100 is expected to rank above the local 75, which is also stored as the
			// profile's online score.
			Assert.Contains( "Sent to all players: CSpawnMessage", Play( "Wait 6000" ) );
			Play( "Wait 54000" );
			Assert.True( mScreen.Contains( "> MultiplayerResultsDialog\n    Description: Deathmatch\n    GameOver\n" +
				"    Name1: Bravo\n    Score1: 100\n    Name2: Player1\n    Score2: 75\n" ), mScreen );
			Assert.Equal( 75, Profile.OnlineScore );
		}

		[Fact]
		public void PickupsAndClockFollowOtherConsoles()
		{
			// Joining the first listed session makes its host Players[0] and the local gamer
			// Players[1].
			Play( "Down", "A", "A" );
			IPlayer host = Session.Players[0];
			Play( "A", "", "" );
			Assert.True( Session.Players[1].IsLocal );

			Session.ReceiveMessage( host, new CTriggerMessage { TriggerIndex = 0 } );
			Session.ReceiveMessage( host, new CClockMessage { Clock = TTime.FromMilliseconds( 75000 ) } );
			Play( "Wait 2000" );
			Assert.DoesNotContain( "Pickup Ammo", mScreen );
			// A clock message of 75000 ms is expected to read as 01:15.
			Assert.Contains( "Time: 01:15", mScreen );

			// Walking left is expected to reach pickup 1, which this console then broadcasts.
			Play( "LeftStick -1 0", "Wait 2000" );
			Assert.Contains( "Sent to all players: CTriggerMessage TriggerIndex=1", mScreen );
		}

		[Fact]
		public void TeamMatesAreSparedAndTeamsWin()
		{
			Play( "Down", "A", "X" );
			// Level 1 is selected before Bravo joins with soldier 0, so that the two are
			// teammates.
			Multiplayer.SelectLevel( 1 );
			mBravo = Session.AddRemotePlayer( "Bravo" );
			mBravo.CustomData = new CRemotePlayerProperties( 0 );
			Play( "A", "", "", "" );
			Assert.Contains( "WhiteCrosshair", mScreen );

			// A teammate is expected to show a white crosshair and to take no damage message when
			// shot.
			Assert.DoesNotContain( "CPlayerDamageMessage", Play( "RightTrigger 1" ) );
			Play( "RightTrigger 0" );

			IPlayer charlie = Session.AddRemotePlayer( "Charlie" );
			// This kill of Charlie by Id 1 gives the local player 100, which the team result after
			// five minutes is expected to show.
			Session.ReceiveMessage( mBravo, new CPlayerDeadMessage( charlie.Id, 1 ) );
			Play( "Wait 300000" );
			Assert.Contains( "> TeamResultsDialog\n    Description: Team deathmatch\n    AlphaTeamWins\n    Name1: Player1\n    Score1: 100\n    Name2: Bravo\n    Score2: 0\n", mScreen );
		}
	}
}
