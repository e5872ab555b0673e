// Stand-in for the game's engine, which is not available: game modes as layers, the level they
// load and run (arena, characters, clock, limits), its results, and the game loop that reads typed
// pad lines and prints the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Engine.Gui;
using Engine.Input;
using Engine.Online;

namespace Engine.Games.Action
{
	public class CLevelResults
	{
		public struct TEntry
		{
			public string mPlayerName;
			public int mTeam;
			public int mScore;
			public TTime mTime;

			public TEntry( string playerName ) : this() { mPlayerName = playerName ?? ""; }

			public bool Valid { get { return mPlayerName != null; } }
		}

		private List<TEntry> mEntries = new List<TEntry>();

		public int GameModeId { get; private set; }
		public string LevelDescription { get; private set; }
		public bool ObjectiveAchieved { get; private set; }
		public int NumEntries { get { return mEntries.Count; } }

		public CLevelResults( int gameModeId, string levelDescription, bool objectiveAchieved )
		{
			GameModeId = gameModeId;
			LevelDescription = levelDescription;
			ObjectiveAchieved = objectiveAchieved;
		}

		public void AddEntry( TEntry entry )
		{
			if ( entry.Valid ) mEntries.Add( entry );
		}

		public void SortByScore()
		{
			mEntries = mEntries.OrderByDescending( e => e.mScore ).ToList();
		}

		public TEntry GetEntry( int index )
		{
			return index >= 0 && index < mEntries.Count ? mEntries[index] : new TEntry();
		}

		/// <summary>
		/// The slot-th entry of the team.
		/// </summary>
		public TEntry GetEntry( int team, int slot )
		{
			return mEntries.Where( e => e.mTeam == team ).Skip( slot ).FirstOrDefault();
		}

		public int ComputeTeamScore( int team )
		{
			return mEntries.Where( e => e.mTeam == team ).Sum( e => e.mScore );
		}
	}

	public interface IGameMode
	{
		CLevelParams CurrentLevelParams { get; }
		TTime LevelTimeLimit { set; }
		int LevelScoreLimit { set; }
		void SelectLevel( int index );
		void StartLevel();
		void OnCancelLevelSetup();
	}

	/// <summary>
	/// Creates and runs the characters of a level: the local player, a remote character for each
	/// other gamer of the session, and the level's CPU soldiers.
	/// </summary>
	public class CCharacterManager
	{
		public CLevelParams LevelParams { get; private set; }
		public CArena Arena { get; private set; }
		public List<CCharacter> Characters { get; private set; }
		public CCharacter LocalCharacter { get; private set; }

		public CCharacterManager( CLevelParams param )
		{
			LevelParams = param;
			Characters = new List<CCharacter>();
		}

		protected internal virtual int GetLocalCharacterTemplateIndex() { return 0; }
		protected internal virtual int GetRemoteCharacterTemplateIndex( IPlayer remotePlayer ) { return 0; }
		protected internal virtual TMatrix GetStartingPosition( CCharacterParams characterParams, int index, int numCharacters, CArena arena )
		{
			return TMatrix.Identity;
		}

		internal void CreateCharacters( int gameModeId )
		{
			Arena = new CArena( CDatabase.Singleton.GetArenaParams( LevelParams.ArenaName ) );
			ISession session = gameModeId == 2 ? Online.API.SessionManager.Session : null;
			List<CCharacterParams> all = new List<CCharacterParams>();
			IPlayer local = session != null ? session.LocalPlayer : null;
			all.Add( NewParams( GetLocalCharacterTemplateIndex(), local != null ? local.Name : CDatabase.Singleton.GamerName, local, true ) );
			foreach ( IPlayer player in session != null ? session.Players.Where( p => !p.IsLocal ) : new IPlayer[0] )
			{
				all.Add( NewParams( GetRemoteCharacterTemplateIndex( player ), player.Name, player, false ) );
			}
			foreach ( int template in LevelParams.CpuTemplates )
			{
				all.Add( NewParams( template, CDatabase.Singleton.GetTemplate( template ).Name + " " + all.Count, null, false ) );
			}
			for ( int i = 0; i < all.Count; ++i )
			{
				all[i].WorldMatrix = GetStartingPosition( all[i], i, all.Count, Arena );
				CCharacter character = (CCharacter) CReflectionHelper.CreateInstance( all[i].Template.ClassName, all[i] );
				Characters.Add( character );
				if ( all[i].Local ) LocalCharacter = character;
			}
		}

		private CCharacterParams NewParams( int template, string name, IPlayer player, bool local )
		{
			return new CCharacterParams
			{
				Name = name, GameModeId = LevelParams.GameModeId, StageId = LevelParams.StageId,
				CustomLevelProperties = new CPropertyParser( LevelParams.CustomProperties ),
				Template = CDatabase.Singleton.GetTemplate( template ), LocalIndex = 0, LevelDifficulty = LevelParams.Difficulty,
				PublishScores = LevelParams.PublishScores, Local = local, Player = player, Manager = this
			};
		}

		public CCharacter GetCharacterByOnlineId( byte onlineId )
		{
			return Characters.FirstOrDefault( c => c.CharacterParams.Player != null && c.OnlineId == onlineId );
		}

		internal void Update( TTime elapsed )
		{
			foreach ( CCharacter character in Characters.ToList() ) character.Update( elapsed );
		}

		internal void Release()
		{
			foreach ( CCharacter character in Characters ) character.Release();
		}
	}

	/// <summary>
	/// A game mode layer (CustomData GameMode=id;SetupLayer=name): it opens its match setup with
	/// itself as the parameter, loads the level on the frame after StartLevel, runs it until its time
	/// or score limit, shows the results and closes when they close. Start pauses the level.
	/// </summary>
	public class CGameMode : CLayer, IGameMode
	{
		private int mLevelIndex;
		private bool mLoading, mFinished;
		private CLevelResults mResults;

		public int GameModeId { get; private set; }
		public CLevelParams CurrentLevelParams { get; private set; }
		public TTime LevelTimeLimit { get; set; }
		public int LevelScoreLimit { get; set; }
		public CCharacterManager CharacterManager { get; private set; }
		public TTime LevelTime { get; private set; }
		public bool Paused { get; private set; }

		public CGameMode( CLayerParams param ) : base( param )
		{
			GameModeId = new CPropertyParser( param.CustomData ).GetIntProperty( "GameMode" );
		}

		protected internal override void OnOpen( object param )
		{
			base.OnOpen( param );
			SelectLevel( 0 );
			Gui.API.LayerManager.OpenLayer( new CPropertyParser( Params.CustomData ).GetStringProperty( "SetupLayer" ), this );
		}

		protected internal override void OnClose( bool closingAllLayers )
		{
			EndLevel();
			base.OnClose( closingAllLayers );
		}

		public void SelectLevel( int index )
		{
			mLevelIndex = index;
			CurrentLevelParams = CDatabase.Singleton.GetLevels( GameModeId )[index];
			LevelTimeLimit = CurrentLevelParams.TimeLimit;
			LevelScoreLimit = CurrentLevelParams.ScoreLimit;
		}

		public virtual void StartLevel()
		{
			Gui.API.LayerManager.OpenLayer( "LoadingScreen", CurrentLevelParams );
			mLoading = true;
		}

		public void OnCancelLevelSetup()
		{
			CloseThisLayer();
		}

		public override void Update( TTime elapsed )
		{
			base.Update( elapsed );
			if ( mLoading ) LoadLevel();
			else if ( mFinished )
			{
				if ( !Gui.API.LayerManager.LayerIsOpen( CurrentLevelParams.ResultsLayer ) ) CloseThisLayer();
			}
			else if ( CharacterManager != null )
			{
				if ( Input.API.ControllerManager.GetController( EControllerId.ControllerId1 ).IsPressed( EButton.Start ) )
				{
					Paused = !Paused;
					foreach ( CCharacter character in CharacterManager.Characters ) character.OnPause( Paused );
				}
				if ( Paused ) return;
				LevelTime = LevelTime + elapsed;
				CharacterManager.Update( elapsed );
				int bestScore = CharacterManager.Characters.Select( c => c.GetLevelResults( false ).mScore ).Max();
				if ( LevelTime >= LevelTimeLimit || bestScore >= LevelScoreLimit ) FinishLevel();
			}
		}

		private void LoadLevel()
		{
			mLoading = false;
			mFinished = false;
			Paused = false;
			LevelTime = new TTime();
			Physics.API.Simulator.Reset();
			Graphics.API.SceneManager.Reset();
			CharacterManager = (CCharacterManager) CReflectionHelper.CreateInstance( CurrentLevelParams.CharacterManagerClass, CurrentLevelParams );
			CharacterManager.CreateCharacters( GameModeId );
			Gui.API.LayerManager.CloseLayer( "LoadingScreen" );
			foreach ( CCharacter character in CharacterManager.Characters.Where( c => c.IsLocal ) )
			{
				character.InitCameras();
				character.EnableDisplay( true );
			}
			foreach ( CCharacter character in CharacterManager.Characters ) character.StateMachine.ChangeState( 1 );
		}

		/// <summary>
		/// Every character finishes, the local player stores and submits its score, and the results
		/// layer opens with each character's entry.
		/// </summary>
		private void FinishLevel()
		{
			mFinished = true;
			CCharacter local = CharacterManager.LocalCharacter;
			foreach ( CCharacter character in CharacterManager.Characters ) character.StateMachine.ChangeState( 2 );
			local.EnableDisplay( false );
			Gui.API.LayerManager.CloseLayersAbove( this );
			bool success = local.ObjectiveAchieved;
			mResults = new CLevelResults( GameModeId, CurrentLevelParams.LevelDescription, success );
			foreach ( CCharacter character in CharacterManager.Characters ) mResults.AddEntry( character.GetLevelResults( success ) );
			local.StoreLevelResultsInProfile( mLevelIndex, success );
			local.SubmitScores( success );
			Gui.API.LayerManager.OpenLayer( CurrentLevelParams.ResultsLayer, mResults );
		}

		private void EndLevel()
		{
			if ( CharacterManager != null ) CharacterManager.Release();
			CharacterManager = null;
			mLoading = mFinished = false;
		}

		internal void Print( StringBuilder screen )
		{
			if ( CharacterManager == null || mFinished ) return;
			int minutes, seconds, millis;
			LevelTime.GetAsStopWatch( out minutes, out seconds, out millis );
			screen.AppendLine( string.Format( "Level {0} time {1:00}:{2:00}{3}", CurrentLevelParams.LevelDescription, minutes, seconds, Paused ? " (paused)" : "" ) );
			foreach ( CCharacter character in CharacterManager.Characters ) screen.AppendLine( "  " + character.Describe() );
			foreach ( CTrigger trigger in CharacterManager.Arena.Triggers.Where( t => t.Enabled ) ) screen.AppendLine( "  Pickup " + trigger.Name + " at " + trigger.Position );
			foreach ( Graphics.IParticleEmitter emitter in Graphics.API.SceneManager.Emitters.Where( e => e.Rate > 0 ) )
			{
				screen.AppendLine( string.Format( "  Particles {0} at {1} rate {2:0.00}", emitter.Name, emitter.Position, emitter.Rate ) );
			}
			foreach ( CCharacter character in CharacterManager.Characters.Where( c => c.Notification != null ) ) screen.AppendLine( "Notification: " + character.Notification );
		}
	}

	public class CCharacterSetupMenu : CMenu
	{
		public CCharacterSetupMenu( CLayerParams param ) : base( param ) { }

		protected internal override void OnCancel( TAction action, EControllerId controllerId ) { CloseThisLayer(); }
	}

	public class CCharacterDisplayLayer : CLayer
	{
		public CCharacterDisplayLayer( CLayerParams param ) : base( param ) { }

		/// <summary>
		/// Writes "a/b" over the label, padded with spaces.
		/// </summary>
		public void UpdateDoubleCounterDisplay( CLabel label, int a, int b )
		{
			if ( label == null ) return;
			string text = a + "/" + b;
			label.Text = new StringBuilder( text.PadRight( label.Text.Length ) );
		}
	}

	/// <summary>
	/// The game: loads Content/<file>.xml, resets every manager, opens the start layer, then runs a
	/// frame (or a Wait's frames) for each typed pad line and prints the screen after it.
	/// </summary>
	public class CActionGame : IDisposable
	{
		private static readonly TTime mFrameTime = TTime.FromSeconds( 1.0f / 30 );
		private static CActionGame mCurrent;

		public bool Exiting { get; private set; }

		public CActionGame( string gameParamsFile, string paramsName )
		{
			mCurrent = this;
			CDatabase.Load( Path.Combine( AppContext.BaseDirectory, "Content", gameParamsFile + ".xml" ), paramsName );
			CDatabase db = CDatabase.Singleton;
			Logic.API.World.Reset();
			Physics.API.Simulator.Reset();
			Graphics.API.SceneManager.Reset();
			CPlatform.Reset();
			Input.API.ControllerManager.Reset( db.ProfileClass );
			Online.API.SessionManager.Reset( db.Sessions );
			Games.API.ScoreBoardManager.Reset();
			Gui.API.LayerManager.Reset( db.Layers );
			Audio.API.SoundPlayer.TakePlayed();
		}

		public static void Exit()
		{
			if ( mCurrent != null ) mCurrent.Exiting = true;
		}

		public string Start()
		{
			Gui.API.LayerManager.OpenLayer( CDatabase.Singleton.StartLayer );
			return Screen();
		}

		public void Run()
		{
			Console.Write( Start() );
			string line;
			while ( !Exiting && ( line = Console.ReadLine() ) != null )
			{
				Console.WriteLine( "> " + line );
				Console.Write( Step( line ) );
			}
		}

		/// <summary>
		/// One typed pad line, then the screen.
		/// </summary>
		public string Step( string line )
		{
			string[] words = CStringHelper.SplitSpaceSeparated( line );
			CController controller = (CController) Input.API.ControllerManager.GetController( EControllerId.ControllerId1 );
			int frames = 1;
			EButton button;
			float[] values = words.Skip( 1 ).Select( w => float.Parse( w, System.Globalization.CultureInfo.InvariantCulture ) ).ToArray();
			if ( words.Length == 0 ) { }
			else if ( Enum.TryParse( words[0], true, out button ) ) controller.Press( button );
			else if ( words[0] == "LeftStick" ) controller.LeftStick = new TVector2( values[0], values[1] );
			else if ( words[0] == "RightStick" ) controller.RightStick = new TVector2( values[0], values[1] );
			else if ( words[0] == "RightTrigger" ) controller.RightTrigger = values[0];
			else if ( words[0] == "Wait" ) frames = Math.Max( 1, (int) Math.Round( values[0] * 30 / 1000 ) );
			for ( int i = 0; i < frames && !Exiting; ++i )
			{
				Gui.API.LayerManager.Update( mFrameTime );
				Gui.API.LayerManager.HandleInput( controller, mFrameTime );
				Input.API.ControllerManager.EndFrame( mFrameTime );
			}
			return Screen();
		}

		private static string Screen()
		{
			StringBuilder screen = new StringBuilder();
			Gui.API.LayerManager.Print( screen );
			foreach ( CGameMode mode in Gui.API.LayerManager.OpenLayers.OfType<CGameMode>() ) mode.Print( screen );
			foreach ( string sent in Online.API.SessionManager.TakeSent() ) screen.AppendLine( sent );
			string sounds = Audio.API.SoundPlayer.TakePlayed();
			if ( sounds.Length > 0 ) screen.AppendLine( "Sounds: " + sounds );
			CController c = (CController) Input.API.ControllerManager.GetController( EControllerId.ControllerId1 );
			if ( c.LeftMotorVibrationAmount > 0 || c.RightMotorVibrationAmount > 0 )
			{
				screen.AppendLine( string.Format( "Rumble: left {0:0.0} right {1:0.0}", c.LeftMotorVibrationAmount, c.RightMotorVibrationAmount ) );
			}
			return screen.ToString();
		}

		public void Dispose()
		{
		}
	}
}
