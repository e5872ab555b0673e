/*
 * Binds the option spinners of the options menu to the player profile. Callbacks are registered by
 * name before the base open runs and cleared with null before the base close. Each input-control
 * callback does one of two things. When CopyFromProfile is set, it copies a profile value into the
 * spinner's index. Otherwise it writes the spinner value back to the profile and sets SaveChanges.
 */
using System.Linq;
using Engine;
using Engine.Input;
using Engine.Input.API;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Games;
using Engine.Games.Action;

namespace TaskForce2
{
	/// <summary>
	/// 
	/// </summary>
	public class COptionsScreen : COptionsMenu
	{
		
		#region --- Constructor ---

		/// <summary>
		/// 
		/// </summary>
		public COptionsScreen( CLayerParams param )
			: base( param )
		{
		}
		#endregion
		
		#region --- Methods ---

		#region --- CLayer virtual methods ---

		protected override void OnOpen( object param )
		{
			// register callback for each spinner
			this.RegisterSpinnerCallback( "MusicVolume", this.OnMusicVolume );
			this.RegisterSpinnerCallback( "SoundVolume", this.OnSoundVolume );
			this.RegisterSpinnerCallback( "AutoReload", this.OnAutoReload );
			this.RegisterSpinnerCallback( "InvertYAxis", this.OnInvertYAxis );
			this.RegisterSpinnerCallback( "AimingSensitivityX", this.OnAimingSensitivityX );
			this.RegisterSpinnerCallback( "AimingSensitivityY", this.OnAimingSensitivityY );
			this.RegisterSpinnerCallback( "Rumble", this.OnRumbleEnabled );

			base.OnOpen( param );
		}

		protected override void OnClose( bool closingAllLayers )
		{
			// unregister callbacks
			this.RegisterSpinnerCallback( "MusicVolume", null );
			this.RegisterSpinnerCallback( "SoundVolume", null );
			this.RegisterSpinnerCallback( "AutoReload", null );
			this.RegisterSpinnerCallback( "InvertYAxis", null );
			this.RegisterSpinnerCallback( "AimingSensitivityX", null );
			this.RegisterSpinnerCallback( "AimingSensitivityY", null );
			this.RegisterSpinnerCallback( "Rumble", null );

			base.OnClose( closingAllLayers );
		}
		#endregion

		#region --- Input control ---

		private void OnAutoReload( CSpinner spinner, int spinnerValue )
		{
			// AutoReloading belongs to CProfileData, hence the cast; a profile of any other type
			// makes this callback do nothing.
			CProfileData profileData = this.GetProfileData() as CProfileData;

			if( profileData != null )
			{
				// The spinner index and the stored profile value are the same integer; choosing
				// the second entry stores 1.
				if( this.CopyFromProfile )
				{
					// copy changes from profile
					spinner.CurrentIndex = profileData.AutoReloading;
				}
				else
				{
					// store changes to profile
					profileData.AutoReloading = spinnerValue;

					// save changes immediately
					this.SaveChanges = true;
				}
			}
		}
   
		private void OnInvertYAxis( CSpinner spinner, int spinnerValue )
		{
			CCommonProfileData profileData = this.GetProfileData();

			if( profileData != null )
			{
				if( this.CopyFromProfile )
				{
					// copy changes from profile
					spinner.CurrentIndex = profileData.InvertYAxis;
				}
				else
				{
					// store changes to profile
					profileData.InvertYAxis = spinnerValue;

					// save changes immediately
					this.SaveChanges = true;
				}
			}
		}

		private void OnAimingSensitivityX( CSpinner spinner, int spinnerValue )
		{
			CCommonProfileData profileData = this.GetProfileData();

			if( profileData != null )
			{
				// Stores the index that the character's GetAimingSensitivity reads: 1 multiplies
				// and 2 divides by the template factor, and other values leave sensitivity at 1.
				if( this.CopyFromProfile )
				{
					// copy changes from profile
					spinner.CurrentIndex = profileData.AimingSensitivityX;
				}
				else
				{
					// store changes to profile
					profileData.AimingSensitivityX = spinnerValue;

					// save changes immediately
					this.SaveChanges = true;
				}
			}
		}

		private void OnAimingSensitivityY( CSpinner spinner, int spinnerValue )
		{
			CCommonProfileData profileData = this.GetProfileData();

			if( profileData != null )
			{
				if( this.CopyFromProfile )
				{
					// copy changes from profile
					spinner.CurrentIndex = profileData.AimingSensitivityY;
				}
				else
				{
					// store changes to profile
					profileData.AimingSensitivityY = spinnerValue;

					// save changes immediately
					this.SaveChanges = true;
				}
			}
		}
		#endregion

		#endregion
    
	}
}
