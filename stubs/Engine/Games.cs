// Stand-in for the game's engine, which is not available: the loading and splash screens, arenas,
// the camera group, the score board, sessions and options menus, the common profile and the
// in-memory score boards.
using System.Collections.Generic;
using System.Linq;
using Engine.Graphics;
using Engine.Gui;
using Engine.Input;
using Engine.Online;

namespace Engine.Games
{
	public class CLoadingScreen : CLayer
	{
		public CLoadingScreen( CLayerParams param ) : base( param ) { }
	}

	/// <summary>
	/// Ends after its Duration (CustomData, ms) or at a press; then opens Next, or ends the game.
	/// </summary>
	public class CSkippableSplashScreen : CLayer
	{
		private TTime mTime;
		private CPropertyParser mData;

		public bool PollActiveControllersOnly { get; set; }

		public CSkippableSplashScreen( CLayerParams param ) : base( param )
		{
			mData = new CPropertyParser( param.CustomData );
		}

		protected internal override void OnOpen( object param )
		{
			base.OnOpen( param );
			mTime = new TTime();
		}

		public override void Update( TTime elapsed )
		{
			base.Update( elapsed );
			mTime = mTime + elapsed;
			bool skipped = false;
			for ( EControllerId id = EControllerId.ControllerId1; id <= EControllerId.ControllerId4; ++id )
			{
				IController controller = Input.API.ControllerManager.GetController( id );
				if ( PollActiveControllersOnly && !Input.API.ControllerManager.IsActive( id ) ) continue;
				if ( controller.IsPressed( EButton.A ) || controller.IsPressed( EButton.B ) || controller.IsPressed( EButton.Start ) )
				{
					skipped = true;
					( (CController) controller ).EndFrame( new TTime() );
				}
			}
			if ( skipped || mTime >= TTime.FromMilliseconds( mData.GetIntProperty( "Duration" ) ) )
			{
				CloseThisLayer();
				if ( mData.GetStringProperty( "Next" ) != null ) Gui.API.LayerManager.OpenLayer( mData.GetStringProperty( "Next" ) );
				else Action.CActionGame.Exit();
			}
		}
	}

	public class CArenaParams
	{
		public string ArenaName { get; internal set; }
		internal Dictionary<string, TMatrix> Bones = new Dictionary<string, TMatrix>();
		internal List<KeyValuePair<string, TVector3>> Pickups = new List<KeyValuePair<string, TVector3>>();
		internal TVector3 Min, Max;
	}

	public class CArena
	{
		public CArenaParams Params { get; private set; }
		public List<Action.CTrigger> Triggers { get; private set; }

		public CArena( CArenaParams param )
		{
			Params = param;
			Triggers = new List<Action.CTrigger>();
			Physics.API.Simulator.SetScenery( param.Min, param.Max );
			foreach ( KeyValuePair<string, TVector3> pickup in param.Pickups ) AddTrigger( pickup.Key, pickup.Value );
		}

		public Action.CTrigger AddTrigger( string name, TVector3 position )
		{
			Action.CTrigger trigger = new Action.CTrigger( Action.CDatabase.Singleton.GetTriggerParams( name ), position, Triggers.Count );
			Triggers.Add( trigger );
			return trigger;
		}

		public bool GetSceneryModelBoneTransform( string boneName, ref TMatrix transform )
		{
			return Params.Bones.TryGetValue( boneName, out transform );
		}
	}

	/// <summary>
	/// A first-person camera at eye height and a third-person one; the Back button changes camera.
	/// </summary>
	public class CCameraGroup
	{
		private CCamera mFirstPerson = new CCamera( "FirstPerson", new TVector3( 0, 1.6f, 0 ) );
		private CCamera mThirdPerson = new CCamera( "ThirdPerson", new TVector3( 0, 2.5f, 3 ) );

		public int EntityId { get; private set; }
		public int ListenerIndex { get; set; }

		public CCameraGroup( int entityId, int localPlayerIndex, bool thirdPersonFirst )
		{
			EntityId = entityId;
			Activate( thirdPersonFirst ? 1 : 0 );
		}

		public IFirstPersonShooterCamera GetFirstPersonShooterCamera() { return mFirstPerson; }

		public ICamera GetCurrentCamera() { return mFirstPerson.Enabled ? mFirstPerson : mThirdPerson; }

		public virtual void Release() { }

		public virtual void Activate( int index )
		{
			mFirstPerson.Enabled = index == 0;
		}

		public virtual void Update( TTime elapsed ) { }

		public virtual void ChangeCamera()
		{
			mFirstPerson.Enabled = !mFirstPerson.Enabled;
		}

		internal string Describe()
		{
			CCameraRotation r = mFirstPerson.Rotation;
			return "Camera " + GetCurrentCamera().Name + " at " + mFirstPerson.Position + " looking " + r.LookAtVector +
				string.Format( " height {0:0.0000} roll {1:0.0}", mFirstPerson.Position.Y, r.Roll.ToDegrees( false ) );
		}
	}

	/// <summary>
	/// Rows RowN from the local or global board, Up/Down scroll, B closes.
	/// </summary>
	public class CScoreBoardLayer : CMenu
	{
		private bool mShowingGlobal;
		private int mTop;

		public string ScoreDisplayFormat { get; set; }
		public string TimeDisplayFormat { get; set; }
		public string ScoreBoardDescriptionLabel { get; set; }

		public CScoreBoardLayer( CLayerParams param ) : base( param ) { }

		protected internal override void OnOpen( object param )
		{
			base.OnOpen( param );
			mShowingGlobal = false;
			mTop = 0;
			ChangeLabelText( ScoreBoardDescriptionLabel, new CPropertyParser( Params.CustomData ).GetStringProperty( "Description" ) );
			ShowRows();
		}

		public void ToggleLocalGlobal()
		{
			mShowingGlobal = !mShowingGlobal;
			mTop = 0;
			ShowRows();
		}

		private void ShowRows()
		{
			List<KeyValuePair<string, int>> scores = API.ScoreBoardManager.GetScores( mShowingGlobal );
			List<CLabel> rows = GetRows( "Row" );
			for ( int i = 0; i < rows.Count; ++i )
			{
				int rank = mTop + i;
				rows[i].Text = new System.Text.StringBuilder( rank < scores.Count ?
					string.Format( ScoreDisplayFormat, rank + 1, scores[rank].Key, scores[rank].Value ) : "" );
			}
			UpdateTitle( mShowingGlobal );
			ShowUpArrow( mTop > 0 );
			ShowDownArrow( mTop + rows.Count < scores.Count );
		}

		internal override void OnDirection( EButton button )
		{
			int count = API.ScoreBoardManager.GetScores( mShowingGlobal ).Count;
			int rows = GetRows( "Row" ).Count;
			if ( button == EButton.Up && mTop > 0 ) mTop--;
			if ( button == EButton.Down && mTop + rows < count ) mTop++;
			ShowRows();
		}

		protected internal override void OnCancel( TAction action, EControllerId controllerId ) { CloseThisLayer(); }
		protected internal virtual void ShowUpArrow( bool show ) { }
		protected internal virtual void ShowDownArrow( bool show ) { }
		protected internal virtual void UpdateTitle( bool showingGlobal ) { }
	}

	/// <summary>
	/// The sessions that the data file lists, SessionN rows; X hosts, A joins, Y refreshes, B closes.
	/// </summary>
	public class CSessionsMenu : CMenu
	{
		private List<CSessionInfo> mSessions = new List<CSessionInfo>();
		private int mFocus, mTop;

		public string XboxLiveTitleLabel { get; set; }
		public string SystemLinkTitleLabel { get; set; }
		public string StatusLabel { get; set; }
		public string SessionInfoFormat { get; set; }
		public int MaxPlayers { get; set; }
		public int MaxLocalPlayers { get; set; }
		public bool ShowFocus { get { return mSessions.Count > 0; } }

		public CSessionsMenu( CLayerParams param ) : base( param ) { }

		protected internal virtual ISessionEventHandler SessionEventHandler { get { return null; } }
		protected internal virtual void OpenOnlineGameModeLayer() { }
		protected internal virtual void OpenVersionMismatchDialog( bool olderVersion ) { }
		protected internal virtual void ShowButtons( bool show ) { }
		protected internal virtual void ShowUpArrow( bool show ) { }
		protected internal virtual void ShowDownArrow( bool show ) { }

		protected internal override void OnOpen( object param )
		{
			base.OnOpen( param );
			HideWindow( XboxLiveTitleLabel, true );
			HideWindow( SystemLinkTitleLabel, false );
			Refresh();
		}

		private void Refresh()
		{
			mSessions = Online.API.SessionManager.AvailableSessions.ToList();
			mFocus = mTop = 0;
			ChangeLabelText( StatusLabel, mSessions.Count + " sessions found" );
			ShowSessions();
		}


		private void ShowSessions()
		{
			List<CLabel> rows = GetRows( "Session" );
			for ( int i = 0; i < rows.Count; ++i )
			{
				CSessionInfo info = mTop + i < mSessions.Count ? mSessions[mTop + i] : null;
				rows[i].Text = new System.Text.StringBuilder( info == null ? "" : string.Format( SessionInfoFormat, info.HostName,
					info.Players, info.MaxPlayers, "v" + info.Version, info.Players < info.MaxPlayers ? "Open" : "Full" ) );
			}
			ShowButtons( true );
			ShowUpArrow( mTop > 0 );
			ShowDownArrow( mTop + rows.Count < mSessions.Count );
		}

		internal override bool IsFocused( CWindow window )
		{
			return ShowFocus && GetRows( "Session" ).IndexOf( window as CLabel ) == mFocus - mTop;
		}

		internal override void OnDirection( EButton button )
		{
			int rows = GetRows( "Session" ).Count;
			if ( button == EButton.Up && mFocus > 0 ) mFocus--;
			if ( button == EButton.Down && mFocus < mSessions.Count - 1 ) mFocus++;
			mTop = CMath.Clamp( mTop, mFocus - rows + 1, mFocus );
			ShowSessions();
		}

		private string GamerName { get { return Action.CDatabase.Singleton.GamerName; } }

		protected internal override void OnAccept( TAction action, EControllerId controllerId )
		{
			if ( !ShowFocus ) return;
			CSessionInfo info = mSessions[mFocus];
			if ( info.Version != Action.CDatabase.Singleton.Version )
			{
				OpenVersionMismatchDialog( info.Version < Action.CDatabase.Singleton.Version );
				return;
			}
			Online.API.SessionManager.Join( info, GamerName ).EventHandler = SessionEventHandler;
			OpenOnlineGameModeLayer();
		}

		protected internal override void OnXButtonPressed( TAction action, EControllerId controllerId )
		{
			Online.API.SessionManager.Host( GamerName, MaxPlayers ).EventHandler = SessionEventHandler;
			OpenOnlineGameModeLayer();
		}

		protected internal override void OnYButtonPressed( TAction action, EControllerId controllerId ) { Refresh(); }

		protected internal override void OnCancel( TAction action, EControllerId controllerId ) { CloseThisLayer(); }
	}

	/// <summary>
	/// Spinners load from the profile while CopyFromProfile is set (on open), else store into it.
	/// </summary>
	public class COptionsMenu : CMenu
	{
		public bool CopyFromProfile { get; private set; }

		public COptionsMenu( CLayerParams param ) : base( param ) { }

		public CCommonProfileData GetProfileData()
		{
			return Input.API.ControllerManager.GetProfileData<CCommonProfileData>( EControllerId.ControllerId1 );
		}

		protected internal override void OnOpen( object param )
		{
			CopyFromProfile = true;
			base.OnOpen( param );
			CopyFromProfile = false;
		}

		protected internal override void OnCancel( TAction action, EControllerId controllerId ) { CloseThisLayer(); }

		private void Option( CSpinner spinner, int spinnerValue, ref int option )
		{
			if ( CopyFromProfile ) spinner.CurrentIndex = option;
			else { option = spinnerValue; SaveChanges = true; }
		}

		protected void OnMusicVolume( CSpinner spinner, int spinnerValue ) { Option( spinner, spinnerValue, ref GetProfileData().mMusicVolume ); }
		protected void OnSoundVolume( CSpinner spinner, int spinnerValue ) { Option( spinner, spinnerValue, ref GetProfileData().mSoundVolume ); }
		protected void OnRumbleEnabled( CSpinner spinner, int spinnerValue ) { Option( spinner, spinnerValue, ref GetProfileData().mRumble ); }
	}

	/// <summary>
	/// The options every game keeps, as spinner indices.
	/// </summary>
	public class CCommonProfileData
	{
		internal int mMusicVolume = 2, mSoundVolume = 2, mRumble = 1;

		public int InvertYAxis { get; set; }
		public int AimingSensitivityX { get; set; }
		public int AimingSensitivityY { get; set; }
		public int MusicVolume { get { return mMusicVolume; } }
		public int SoundVolume { get { return mSoundVolume; } }
		public int Rumble { get { return mRumble; } }
	}
}

namespace Engine.Games.API
{
	/// <summary>
	/// The local and global boards, kept in memory for the run.
	/// </summary>
	public class ScoreBoardManager
	{
		private static List<KeyValuePair<string, int>> mLocal = new List<KeyValuePair<string, int>>();
		private static List<KeyValuePair<string, int>> mGlobal = new List<KeyValuePair<string, int>>();

		internal static void Reset()
		{
			mLocal.Clear();
			mGlobal.Clear();
		}

		public static void InsertLocalScore( int gameModeId, int stageId, string playerName, int score )
		{
			mLocal.Add( new KeyValuePair<string, int>( playerName, score ) );
		}

		public static void InsertGlobalScore( int gameModeId, int stageId, string playerName, int score )
		{
			mGlobal.Add( new KeyValuePair<string, int>( playerName, score ) );
		}

		public static List<KeyValuePair<string, int>> GetScores( bool global )
		{
			return ( global ? mGlobal : mLocal ).OrderByDescending( s => s.Value ).ToList();
		}
	}
}
