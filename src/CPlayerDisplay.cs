/*
 * In-game overlay that writes the weapon icon, ammo, health, score and time into label windows and
 * toggles a white or red crosshair. OnOpen looks the windows up by name once and caches them, and
 * the update methods check their window for null, so a missing window is skipped. Labels are
 * edited in place through their StringBuilder text and padded with spaces after the written value.
 */
using System;
using System.Linq;
using System.Text;

namespace TaskForce2
{
	/// <summary>
	/// Player display.
	/// </summary>
	public class CPlayerDisplay : Engine.Games.Action.CCharacterDisplayLayer
	{
		private Engine.Gui.CWindow mWeaponIcon;
		private Engine.Gui.CLabel mAmmoDigits;
		private Engine.Gui.CLabel mHealthDigits;
		private Engine.Gui.CLabel mScoreDigits;
		private Engine.Gui.CLabel mTimeDigits;
		private Engine.Gui.CWindow mWhiteCrosshair;
		private Engine.Gui.CWindow mRedCrosshair;
		/// <summary>
		/// Half the white crosshair's texture width and height, so 64 by 32 gives (32, 16); it
		/// keeps its default value when that window is missing.
		/// </summary>
		private Engine.TVector2 mCrosshairOffset;

		public CPlayerDisplay( Engine.Gui.CLayerParams param )
			: base( param )
		{
		}

		protected override void OnOpen( object param )
		{
			base.OnOpen( param );

			mWeaponIcon = GetWindow( "Weapon" );
			mAmmoDigits = GetWindow( "Ammo" ) as Engine.Gui.CLabel;
			mHealthDigits = GetWindow( "Health" ) as Engine.Gui.CLabel;
			mScoreDigits = GetWindow( "Score" ) as Engine.Gui.CLabel;
			mTimeDigits = GetWindow( "Time" ) as Engine.Gui.CLabel;
			mWhiteCrosshair = GetWindow( "WhiteCrosshair" );
			mRedCrosshair = GetWindow( "RedCrosshair" );
			// Both crosshairs start hidden; UpdateCrosshair sets their visibility later.
			HideWindow( "WhiteCrosshair", true );
			HideWindow( "RedCrosshair", true );

			if ( null != mWhiteCrosshair )
			{
				mCrosshairOffset = new Engine.TVector2( mWhiteCrosshair.TextureWidth / 2, mWhiteCrosshair.TextureHeight / 2 );
			}
		}

		protected override void OnClose( bool closingAllLayers )
		{
			base.OnClose( closingAllLayers );
		}

		public override void Update( Engine.TTime elapsed )
		{
			base.Update( elapsed );
		}

		public void UpdateWeaponIcon( Engine.Games.Action.IWeapon weapon )
		{
			if ( null != weapon && null != mWeaponIcon )
			{
				mWeaponIcon.TextureName = weapon.Icon;
			}
		}

		public void UpdateAmmoDisplay( Engine.Games.Action.IWeapon weapon )
		{
			if ( null != weapon )
			{
				UpdateDoubleCounterDisplay( mAmmoDigits, weapon.CurrentClipAmmo, weapon.RemainingClipsAmmo );
			}
		}

		public void UpdateScoreDisplay( int current )
		{
			if ( null != mScoreDigits )
			{
				// Negative scores are shown as 0.
				int value = Engine.CMath.Max( current, 0 );
				Engine.CStringHelper.CopyNumberDigitsRightAlign( value, mScoreDigits.Text );
			}
		}

		public void UpdateTimeDisplay( Engine.TTime time )
		{
			if ( null != mTimeDigits )
			{
				System.Text.StringBuilder text = mTimeDigits.Text;
				time.GetAsStopWatch( text );
				Engine.CStringHelper.FillString( ' ', text, 5 );
			}
		}

		public void UpdateDamageDisplay( int damage, int maxDamage )
		{
			// Any positive damage opens the PlayerBlood layer, but only while this display is open
			// and not fading out.
			if ( IsOpen && !IsFadingOut && damage > 0 )
			{
				Engine.Gui.API.LayerManager.OpenLayer( "PlayerBlood" );
			}

			// maxDamage > 0 keeps the division valid. Example: damage 30 of 120 gives 30 * 100 /
			// 120 = 25, so the label reads 75% and the rest is filled with spaces.
			if ( null != mHealthDigits && maxDamage > 0 )
			{
				int value = Engine.CMath.Clamp( damage * 100 / maxDamage, 0, 100 );
				int ndx = 0;
				System.Text.StringBuilder text = mHealthDigits.Text;
				Engine.CStringHelper.CopyNumberDigitsLeftAlign( 100 - value, text, ref ndx );

				// The percent sign is written only if the label still has room after the digits.
				if ( ndx < text.Length )
				{
					text[ndx++] = '%';
				}

				Engine.CStringHelper.FillString( ' ', text, ndx );
			}
		}

		public void UpdateCrosshair( Engine.Games.Action.IWeapon weapon, Engine.Graphics.ICamera cam )
		{
			CGun gun = weapon as CGun;

			if ( null != gun && null != cam )
			{
				// At most one crosshair shows while the gun is ready or firing: red when it aims
				// at an enemy, white otherwise. A weapon that isn't a CGun, or a null camera,
				// leaves both as they are.
				bool visible = gun.IsFiring || gun.IsReady;

				if ( null != mWhiteCrosshair )
				{
					mWhiteCrosshair.Visible = visible && !gun.IsAimingAtEnemy;
				}

				if ( null != mRedCrosshair )
				{
					mRedCrosshair.Visible = visible && gun.IsAimingAtEnemy;
				}
			}
		}
	}
}
