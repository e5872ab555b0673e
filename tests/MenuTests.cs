/*
 * Drives the main menu and the screens it opens with pad lines from a fresh game. It checks the
 * layer stack and focused items in the screen text, and the profile and game-mode values they
 * store. Trial state and purchases go through CPlatform, and pad rights and presses on a given
 * controller go through ControllerManager. Some tests seed the profile or the score board first,
 * so the screen shows those values when it opens.
 */
using Engine;
using Engine.Input;
using Xunit;

namespace TaskForce2.Tests
{
	public class MenuTests : CGameTest
	{
		[Fact]
		public void TrialMainMenuOffersUnlockAndPurchaseHidesIt()
		{
			// A fresh game is a trial, so the main menu is expected to open focused on Unlock with
			// its help panel.
			Assert.Contains( "[Unlock]\n    HelpPanel\n    FullVersion", mScreen );

			Assert.Contains( "Marketplace: full version offered", Play( "Down", "Down", "Down", "Down", "Down", "A" ) );
			Assert.True( CPlatform.IsDemoVersion );

			( (CController) Engine.API.ControllerManager.GetController( EControllerId.ControllerId1 ) ).CanPurchase = false;
			Assert.Contains( "Layers: MainMenu > PurchaseNotAllowedDialog", Play( "A" ) );

			Play( "B" );
			// The purchase happens outside the menu, so one idle frame is needed before its
			// confirmation dialog appears.
			CPlatform.Purchase();
			string screen = Play( "" );
			Assert.Contains( "Layers: MainMenu > PurchaseConfirmationDialog", screen );
			Play( "A" );
			Assert.DoesNotContain( "Unlock", mScreen );
			Assert.DoesNotContain( "HelpPanel", mScreen );
			Assert.Contains( "  > [SinglePlayer]", mScreen );
		}

		[Fact]
		public void MatchSetupSpinnersReachTheGameMode()
		{
			Play( "A" );
			Assert.Contains( "Layers: MainMenu > SinglePlayerGameMode > SinglePlayerMenu", mScreen );
			// The match menu is expected to start with a 300000 ms time limit, which is five
			// minutes.
			Assert.Equal( TTime.FromMilliseconds( 300000 ).Milliseconds, ( SinglePlayer.LevelTimeLimit ).Milliseconds );

			// Each Down moves to the next row and Left or Right steps its spinner. The asserts
			// read the rows in order: difficulty to 0, time limit to 600000 ms (ten minutes),
			// score limit to 100, and lighting two steps to Night.
			Play( "Down", "Left", "Down", "Right", "Down", "Left", "Down", "Right", "Right" );
			Assert.Equal( 0, SinglePlayer.CurrentLevelParams.Difficulty );
			Assert.Equal( 600000, SinglePlayer.LevelTimeLimit.Milliseconds );
			Assert.Equal( 100, SinglePlayer.LevelScoreLimit );
			Assert.Equal( "Night", SinglePlayer.CurrentLevelParams.ArenaName );
			Assert.Contains( "  > Lighting: < Night >", mScreen );

			Assert.Contains( "> CharacterSetupScreen", Play( "Down", "A" ) );
			// B from character setup returns to the match menu, which the screen's first line, the
			// layer stack, is expected to end with.
			Assert.EndsWith( "> SinglePlayerMenu", Play( "B" ).Split( '\n' )[0] );

			// B again closes the game mode and leaves only the main menu.
			Assert.Contains( "Layers: MainMenu\n", Play( "B" ) );
			Assert.False( SinglePlayer.IsOpen );
		}

		[Fact]
		public void LoadingScreenShowsLevelWhileBlackScreenIsOpen()
		{
			Play( "A", "A" );
			// During loading, the black screen is expected on top while the level description is
			// shown.
			Assert.Contains( "> LoadingScreen > BlackScreen\n    LevelDescription: Training ground", mScreen );

			Assert.Contains( "Layers: MainMenu > SinglePlayerGameMode > PlayerDisplay\n", Play( "" ) );
		}

		[Fact]
		public void CharacterSetupLocksSoldiersInTrialAndStoresChoice()
		{
			Play( "A", "Down", "Down", "Down", "Down", "Down", "A" );
			// In the trial only the first soldier is unlocked.
			Assert.Contains( "  > [Soldier01Name]\n    [Soldier02Name] (locked)", mScreen );
			Assert.Contains( "Soldier01 (Alpha)\n    Team1\n", mScreen );

			CPlatform.Purchase();
			// After the purchase, leaving and reopening character setup (B, B, A) is expected to
			// show the second soldier unlocked.
			Play( "B", "B", "A" );
			Assert.Contains( "[Soldier02Name]\n", mScreen );
			Play( "Down", "Down", "Down", "Down", "Down" );
			Assert.Contains( "  > [Soldier06Name]", mScreen );
			Assert.Contains( "Soldier06 (Falcon)\n    Team2\n", mScreen );
			Assert.DoesNotContain( "FullGame", mScreen );

			Play( "A" );
			// Five Downs from the first soldier give index 5, which A stores in the profile.
			Assert.Equal( 5, Profile.CharacterIndex );
			Assert.Contains( "  > [Soldier06Name]", Play( "A" ) );

			// Back on the match menu, five Ups and A start the match with an idle frame to load
			// it, and the local character is expected to use the stored Falcon template.
			Play( "B", "Up", "Up", "Up", "Up", "Up", "A", "" );
			Assert.Equal( "Falcon", SinglePlayer.CharacterManager.LocalCharacter.CharacterTemplate.Name );
		}

		[Fact]
		public void TrialShowsFullGameOnLockedSoldierFocus()
		{
			Play( "A", "Down", "Down", "Down", "Down", "Down", "A", "Down", "Down", "Down", "Down" );
			Assert.Contains( "Soldier05 (Eagle)\n    Team2\n    FullGame", mScreen );
			// Focusing a locked soldier in the trial shows FullGame, and A keeps the screen open
			// and leaves the stored index at 0.
			Assert.Contains( "> CharacterSetupScreen", Play( "A" ) );
			Assert.Equal( 0, Profile.CharacterIndex );
		}

		[Fact]
		public void OptionsLoadFromAndStoreToProfile()
		{
			// The profile is set before Options opens, so the spinner is expected to read On from
			// it.
			Profile.InvertYAxis = 1;
			Play( "Down", "Down", "A" );
			Assert.Contains( "InvertYAxis: < On >", mScreen );

			// The rows run AutoReload, InvertYAxis, AimingSensitivityX, AimingSensitivityY and
			// Rumble, and each spinner change is expected to be written to the profile at once.
			Play( "Down", "Down", "Left", "Down", "Left", "Down", "Right", "Down", "Right", "Right", "Down", "Left" );
			Assert.False( Profile.AutoReloadingEnabled );
			Assert.False( Profile.YAxisInverted );
			Assert.Equal( 1, Profile.AimingSensitivityX );
			Assert.Equal( 2, Profile.AimingSensitivityY );
			Assert.False( Profile.RumbleEnabled );

			// Reopening Options is expected to show the stored values read back from the profile.
			Play( "B", "A" );
			Assert.Contains( "AutoReload: < Off >\n    InvertYAxis: < Off >\n    AimingSensitivityX: < High >\n    AimingSensitivityY: < Low >\n    Rumble: < Off >", mScreen );
		}

		[Fact]
		public void EpilogueSkipsOnlyForActiveControllersThenEnds()
		{
			Play( "Down", "Down", "Down", "Down", "A" );
			Assert.Contains( "> EpilogueScreen", mScreen );

			( (CController) Engine.API.ControllerManager.GetController( EControllerId.ControllerId2 ) ).Press( Engine.Input.EButton.A );
			// A press on controller two is expected not to skip the epilogue.
			Play( "" );
			Assert.False( mGame.Exiting );

			Play( "A" );
			Assert.True( mGame.Exiting );
		}

		[Fact]
		public void ScoreBoardListsTogglesAndScrolls()
		{
			// Six local scores, 100 to 600, fill more rows than the five that fit, so the list is
			// expected to show the best five and a DownArrow.
			for ( int i = 1; i <= 6; ++i ) Engine.API.ScoreBoardManager.InsertLocalScore( 1, 0, "Gamer" + i, i * 100 );

			Play( "Down", "Down", "Down", "A" );
			Assert.Contains( "Description: Best scores\n    LocalTitle\n    ToggleGlobal\n    Row1:   1  Gamer6                  600", mScreen );
			Assert.Contains( "Row5:   5  Gamer2                  200\n    DownArrow", mScreen );

			// One Down scrolls by one row, so rank 2 (Gamer5, 500) becomes the first row and an
			// UpArrow appears.
			Play( "Down" );
			Assert.Contains( "UpArrow\n    Row1:   2  Gamer5", mScreen );

			Play( "Y" );
			Assert.Contains( "GlobalTitle\n    ToggleLocal\n    Row1: \n", mScreen );

			Assert.Contains( "Layers: MainMenu\n", Play( "A" ) );
		}
	}
}
