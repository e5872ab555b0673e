/*
 * Drives a single-player game through the inherited Play helper, which feeds pad input lines
 * ("LeftStick x y", button names, "Wait ms") and leaves the rendered screen text in mScreen; Play
 * also returns screen text, which some assertions check directly. Tests then check that text and
 * the live CLocalCharacter state after each input step.
 */
using Engine;
using Engine.Games.Action;
using Xunit;

namespace TaskForce2.Tests
{
	public class PlayingTests : CGameTest
	{
		[Fact]
		public void SticksWalkRunStrafeAndAimWithHud()
		{
			CLocalCharacter player = StartSinglePlayer();
			Play( "", "" );
			// Passing mScreen as the message prints the whole screen if the HUD block is missing.
			Assert.True( mScreen.Contains( "Weapon (RifleIcon)\n    Ammo: 30/3\n    Health: 100%\n    Score:      0\n    Time: 00:00\n    RedCrosshair" ), mScreen );
			Assert.Contains( "Player1: (0.00, 0.00, 0.00) facing 0 Idle", mScreen );

			// Pushing the stick up moves the player along negative Z, about 3 units in 1000 ms
			// while running.
			Play( "LeftStick 0 1", "Wait 1000" );
			Assert.Contains( "Player1: (0.00, 0.00, -3.", mScreen );
			Assert.Contains( " Run ", mScreen );
			Assert.DoesNotContain( "height 1.6000", mScreen );
			Assert.Contains( "Sounds: PlayerFootStep", mScreen );
			Assert.Contains( "Time: 00:01", mScreen );

			Play( "LeftStick 1 0", "Wait 500" );
			// Half a second of full right stick puts X at 0.8-something.
			Assert.Contains( "Player1: (0.8", mScreen );
			Assert.Contains( " WalkRight ", mScreen );
			Assert.Contains( " WalkBackwards ", Play( "LeftStick 0 -1" ) );
			Assert.Contains( " Idle ", Play( "LeftStick 0 0" ) );

			Play( "RightStick 1 0", "Wait 500", "RightStick 0 0" );
			// Turning right for 500 ms leaves the forward vector's X between 0.6 and 0.75.
			Assert.InRange( player.ForwardVector.X, 0.6f, 0.75f );
			Assert.Contains( "WhiteCrosshair", mScreen );
		}

		[Fact]
		public void AimFrictionSlowsTurningOnACharacter()
		{
			CLocalCharacter player = StartSinglePlayer();
			Play( "RightStick 1 0" );
			// With aiming assistance on, one turn step gives -1.5 degrees, half the -3.0 seen with
			// it off.
			Assert.Equal( -1.5f, player.Orientation.ToDegrees( false ), 1 );

			// The profile change is made after NewGame so the next StartSinglePlayer picks it up.
			NewGame();
			Profile.AimingAssistanceEnabled = false;
			player = StartSinglePlayer();
			Play( "RightStick 1 0" );
			Assert.Equal( -3.0f, player.Orientation.ToDegrees( false ), 1 );
		}

		[Fact]
		public void OptionsInvertAndSensitivityReachTheNextLevel()
		{
			Profile.AimingAssistanceEnabled = false;
			Play( "Down", "Down", "A", "Down", "Down", "Down", "Right", "Down", "Down", "Right", "B", "Up", "Up" );
			CLocalCharacter player = StartSinglePlayer();

			Play( "RightStick 0 1", "Wait 500" );
			// Pushing the stick up gives a negative Y look component, so the option change from
			// the menu carries into the level.
			Assert.True( mScreen.Contains( "looking (0.00, -0.74, -0.67)" ), mScreen );
		}

		/// <summary>
		/// Each case pairs a menu direction (or none) with the player's expected MaxDamage, while
		/// the CPU stays at 100.
		/// </summary>
		[Theory]
		[InlineData( "Left", 200 )]
		[InlineData( "", 150 )]
		[InlineData( "Right", 100 )]
		public void DifficultyGivesLocalPlayerArmour( string difficulty, int maxDamage )
		{
			Play( "A", "Down", difficulty, "Up", "A", "" );
			Assert.Equal( maxDamage, SinglePlayer.CharacterManager.LocalCharacter.MaxDamage );
			Assert.Equal( 100, Cpu( 0 ).MaxDamage );
		}

		[Fact]
		public void PickupsRestoreAmmoAndHealthOnce()
		{
			CLocalCharacter player = StartSinglePlayer();
			( (CWeapon) Cpu( 0 ).ActiveWeapon ).PullTrigger( true );
			Play( "", "" );
			( (CWeapon) Cpu( 0 ).ActiveWeapon ).PullTrigger( false );
			Play( "Wait 200" );
			Assert.Equal( 25, player.Damage );
			Assert.True( mScreen.Contains( "Health: 84%" ), mScreen );
			Assert.Contains( "> PlayerDisplay > PlayerBlood", mScreen );

			// Strafing right for 1.5 s reaches an ammo pickup, raising reserve ammo from 3 to 5.
			Play( "B", "LeftStick 1 0", "Wait 1500" );
			Assert.Contains( "PickItem x1", mScreen );
			Assert.Contains( "Ammo: 30/5", Play( "LeftStick 0 0" ) );
			Assert.DoesNotContain( "Pickup Ammo", mScreen );

			// Walking back left collects health, clearing all damage, while the taken ammo pickup
			// does not return.
			Play( "LeftStick -1 0", "Wait 4000" );
			Assert.Equal( 0, player.Damage );
			Assert.Contains( "Health: 100%", mScreen );
			Assert.DoesNotContain( "Pickup", mScreen );
			Assert.Contains( "Ammo: 30/5", mScreen );
		}

		[Fact]
		public void StartPausesAndBackChangesCamera()
		{
			CLocalCharacter player = StartSinglePlayer();
			// While paused, the stick is ignored, so neither the clock nor the player's Z moves.
			Play( "Start", "LeftStick 0 1", "Wait 500" );
			Assert.Contains( "time 00:00 (paused)", mScreen );
			Assert.Equal( 0, player.Position.Z );

			// Clearing Running first lets the check after unpausing show that it was set again.
			player.Running = false;
			Play( "Start", "Wait 500" );
			Assert.True( player.Running );
			Assert.True( player.Position.Z < -1 );

			Play( "Back", "Wait 500" );
			float z = player.Position.Z;
			// After Back switches the camera, Z must not change across the next 500 ms.
			Assert.Contains( "Camera ThirdPerson", Play( "Wait 500" ) );
			Assert.Equal( z, player.Position.Z );
		}
	}
}
