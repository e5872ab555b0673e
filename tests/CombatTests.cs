/*
 * Plays single-player combat through typed pad lines and checks the screen text, character state
 * and ammo that result. Each test reaches a loaded level through StartSinglePlayer and reads CPU
 * soldiers through Cpu. One test calls PullTrigger on a CPU soldier's CWeapon directly, because
 * pad lines only steer the local player. Another calls NewGame in the middle of the test so that
 * its second scenario starts from a fresh menu.
 */
using Engine;
using Engine.Games.Action;
using Xunit;

namespace TaskForce2.Tests
{
	public class CombatTests : CGameTest
	{
		[Fact]
		public void ShootingKillsCpuSoldierAndCreditsTheKill()
		{
			StartSinglePlayer();
			// After two idle frames the crosshair is expected to be red, because the first CPU
			// soldier stands ten units straight ahead of the player's starting aim.
			Assert.Contains( "RedCrosshair", Play( "", "" ) );

			Play( "RightTrigger 1" );
			// A single frame with the trigger held fires one bullet, so the soldier is expected at
			// 25 of its 100 damage, with blood where the ray meets it.
			Assert.Contains( "CPU Soldier 1: (0.00, 0.00, -10.00) facing 180 Hit damage 25/100", mScreen );
			Assert.Contains( "Particles Blood at (0.00, 1.60, -9.92) rate", mScreen );
			Assert.Contains( "Sounds: PlayerImpact x1", mScreen );

			// Holding the trigger for another 400 ms adds hits until the soldier reaches 100
			// damage, which takes at least four hits of 25. The kill is then expected to score 100
			// and rumble the right motor.
			Play( "Wait 400", "RightTrigger 0" );
			Assert.True( Cpu( 0 ).IsDead );
			Assert.Contains( "Score:    100", mScreen );
			Assert.Contains( "Rumble: left 0.0 right 0.3", mScreen );

			// on a floor one unit up, a body shot is no headshot
			NewGame();
			// StartSinglePlayer has already loaded the level, so these positions replace the spawn
			// points rather than being overwritten by them.
			StartSinglePlayer().Position = new TVector3( 0, 1, 0 );
			Cpu( 0 ).Position = new TVector3( 0, 1, -10 );
			Play( "", "RightTrigger 1" );
			Assert.Contains( "CPU Soldier 1: (0.00, 1.00, -10.00) facing 180 Hit damage 25/100", mScreen );
		}

		/// <summary>
		/// One frame of RightStick up raises the aim. A single pull then uses one bullet (30 to 29)
		/// and is expected to kill outright, which the 25-damage body shot above does not.
		/// </summary>
		[Fact]
		public void HeadshotKillsAtOnceAndSceneryTakesSmoke()
		{
			StartSinglePlayer();
			Play( "RightStick 0 1", "", "RightStick 0 0", "RightTrigger 1", "RightTrigger 0" );
			Assert.Equal( 29, SinglePlayer.CharacterManager.LocalCharacter.ActiveWeapon.CurrentClipAmmo );
			Assert.True( Cpu( 0 ).IsDead );

			// Raising the aim for another 300 ms points the ray over the soldier's head, so the
			// bullet is expected to leave smoke on the scenery at a height of 5. The smoke is
			// expected to be gone after 600 ms.
			Play( "RightStick 0 1", "Wait 300", "RightStick 0 0", "RightTrigger 1", "RightTrigger 0" );
			Assert.Contains( "Particles Smoke at (0.00, 5.00, ", mScreen );
			Assert.DoesNotContain( "Smoke", Play( "Wait 600" ) );
		}

		[Fact]
		public void CpuSoldierKillsPlayerWhoFallsAndRespawns()
		{
			CLocalCharacter player = StartSinglePlayer();
			// Walking forward for 300 ms must move the player past z -0.5, along negative Z,
			// before the CPU soldier opens fire.
			Play( "LeftStick 0 1", "Wait 300", "LeftStick 0 0" );
			Assert.True( player.Position.Z < -0.5f );
			CWeapon gun = (CWeapon) Cpu( 0 ).ActiveWeapon;
			gun.PullTrigger( true );
			// One frame of CPU fire is expected to show the blood overlay and rumble the left
			// motor, but to spawn no blood particles for the local player.
			Play( "" );
			Assert.Contains( "> PlayerDisplay > PlayerBlood", mScreen );
			Assert.Contains( "Rumble: left 0.8", mScreen );
			Assert.DoesNotContain( "Particles Blood", mScreen );

			Play( "Wait 600" );
			gun.PullTrigger( false );
			Assert.True( player.IsDead );
			// The local player's limit is 150 damage, not the CPU soldier's 100, so this takes
			// longer than the kill in the first test.
			Assert.Contains( "facing 0 Death damage 150/150 down Playing score 0 weapon hidden", mScreen );
			Assert.Contains( "Sounds: ", mScreen );
			Assert.Contains( "Fall x1", mScreen );

			Play( "RightTrigger 1", "Wait 3000" );
			// With the trigger held for 3 s the player is still down: the camera is expected low
			// and rolled, while the clip is already back to 30.
			Assert.Matches( "height 0.70[0-9]+ roll 55.0", mScreen );
			Assert.Equal( 30, player.ActiveWeapon.CurrentClipAmmo );

			// Only after the trigger is released and 3 s pass is the player expected back at the
			// origin with no damage and a full Rifle 30/3.
			Play( "RightTrigger 0", "Wait 3000" );
			Assert.True( player.IsAlive );
			Assert.Contains( "Player1: (0.00, 0.00, 0.00) facing 0 Idle damage 0/150 Playing score 0 weapon Rifle 30/3", mScreen );
			Assert.Contains( "roll 0.0", mScreen );

			gun.PullTrigger( true );
			Play( "" );
			Assert.Equal( 25, player.Damage );
		}

		[Fact]
		public void WeaponsChangeReloadAndFollowAutoReloadOption()
		{
			// Auto reload is switched off in the profile before the match starts, so the last step
			// depends on it.
			Profile.AutoReloading = 0;
			StartSinglePlayer();
			Assert.Contains( "Weapon (PistolIcon)\n    Ammo: 12/4", Play( "Y" ) );
			Assert.Contains( "Player1: (0.00, 0.00, 0.00) facing 0 Swap", mScreen );

			// The pistol is expected to fire one bullet a pull (12 to 11) even though the trigger
			// is held for 300 ms.
			Assert.Contains( "weapon Pistol 11/4 Firing", Play( "RightTrigger 1", "Wait 300" ) );
			Play( "RightTrigger 0", "X" );
			Assert.Contains( "facing 0 Reload damage", mScreen );
			// X reloads the pistol. A 1600 ms wait is longer than the reload, and one spare clip
			// is spent (12/4 to 12/3).
			Assert.Contains( "weapon Pistol 12/3 Ready", Play( "Wait 1600" ) );

			// With auto reload off, the rifle empties its clip and then stays Ready at 0 with all
			// 3 spare clips left.
			Play( "Y", "RightTrigger 1", "Wait 4000" );
			Assert.Contains( "weapon Rifle 0/3 Ready", mScreen );
		}
	}
}
