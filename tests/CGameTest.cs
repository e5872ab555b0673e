using System.Linq;
using Engine;
using Engine.Games.Action;
using Engine.Gui;
using TaskForce2;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace TaskForce2.Tests
{
	/// <summary>
	/// A new game from the real data file, as Program starts it, played with typed pad lines.
	/// </summary>
	public abstract class CGameTest
	{
		protected CActionGame mGame;
		protected string mScreen;

		protected CGameTest()
		{
			NewGame();
		}

		protected void NewGame()
		{
			CReflectionHelper.AddAssembly( typeof( CMainMenu ).Assembly );
			mGame = new CActionGame( "GameParamsXbox", "ActionGameParams" );
			mScreen = mGame.Start();
		}

		/// <summary>
		/// Types the lines; the screen after the last one.
		/// </summary>
		protected string Play( params string[] lines )
		{
			foreach ( string line in lines ) mScreen = mGame.Step( line );
			return mScreen;
		}

		protected static CLayer Layer( string name ) { return Engine.API.LayerManager.GetLayer( name ); }

		protected static CProfileData Profile
		{
			get { return Engine.API.ControllerManager.GetProfileData<CProfileData>( 0 ); }
		}

		protected static CGameMode SinglePlayer { get { return (CGameMode) Layer( "SinglePlayerGameMode" ); } }

		/// <summary>
		/// Single player from the main menu, StartMatch, and the frame that loads the level.
		/// </summary>
		protected CLocalCharacter StartSinglePlayer()
		{
			Play( "A", "A", "" );
			return (CLocalCharacter) SinglePlayer.CharacterManager.LocalCharacter;
		}

		protected static CGameCharacter Cpu( int index )
		{
			return (CGameCharacter) SinglePlayer.CharacterManager.Characters.Where( c => !c.IsLocal ).ElementAt( index );
		}
	}
}
