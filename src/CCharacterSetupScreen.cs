/*
 * Lets the player pick one of eight soldiers and stores the choice in the first controller's
 * profile. OnOpen wires each SoldierNN name button to a select handler and a focus handler, and
 * hides all detail panels. In the demo only the first soldier's button stays enabled. It then
 * moves focus to the soldier already saved in the profile. Focus handlers show the focused
 * soldier's panel, its team panel and, in the demo, the full-game notice for soldiers other than
 * the first. Selecting a soldier writes its zero-based index into the profile, flags the changes
 * for saving and closes the layer, and OnClose clears every callback OnOpen registered.
 */
using System;

namespace TaskForce2
{
	/// <summary>
	/// Character selection screen.
	/// </summary>
	public class CCharacterSetupScreen : Engine.Games.Action.CCharacterSetupMenu
	{
		/// <summary>
		/// Cached from the platform in OnOpen and read by the focus handler; it is false until the
		/// first open.
		/// </summary>
		bool mDemo;

		public CCharacterSetupScreen( Engine.Gui.CLayerParams param )
			: base( param )
		{
			// Assign delay between left/right scroll events (if analog stick
			// is kept at any direction).
			ScrollingDelay = Engine.TTime.FromMilliseconds( 200 );
		}

		/// <summary>
		/// Reads the profile of the first controller only; callers must handle a null result.
		/// </summary>
		private CProfileData GetProfileData()
		{
			return Engine.Input.API.ControllerManager.GetProfileData<CProfileData>( Engine.Input.EControllerId.ControllerId1 );
		}

		protected override void OnOpen( object param )
		{
			mDemo = Engine.CPlatform.IsDemoVersion;

			RegisterButtonCallback( "Soldier01Name", new Engine.Gui.CButton.Callback( OnSoldier01Selected ) );
			RegisterButtonCallback( "Soldier02Name", new Engine.Gui.CButton.Callback( OnSoldier02Selected ) );
			RegisterButtonCallback( "Soldier03Name", new Engine.Gui.CButton.Callback( OnSoldier03Selected ) );
			RegisterButtonCallback( "Soldier04Name", new Engine.Gui.CButton.Callback( OnSoldier04Selected ) );
			RegisterButtonCallback( "Soldier05Name", new Engine.Gui.CButton.Callback( OnSoldier05Selected ) );
			RegisterButtonCallback( "Soldier06Name", new Engine.Gui.CButton.Callback( OnSoldier06Selected ) );
			RegisterButtonCallback( "Soldier07Name", new Engine.Gui.CButton.Callback( OnSoldier07Selected ) );
			RegisterButtonCallback( "Soldier08Name", new Engine.Gui.CButton.Callback( OnSoldier08Selected ) );

			RegisterFocusCallback( "Soldier01Name", new Engine.Gui.CButton.FocusCallback( OnSoldier01Focus ) );
			RegisterFocusCallback( "Soldier02Name", new Engine.Gui.CButton.FocusCallback( OnSoldier02Focus ) );
			RegisterFocusCallback( "Soldier03Name", new Engine.Gui.CButton.FocusCallback( OnSoldier03Focus ) );
			RegisterFocusCallback( "Soldier04Name", new Engine.Gui.CButton.FocusCallback( OnSoldier04Focus ) );
			RegisterFocusCallback( "Soldier05Name", new Engine.Gui.CButton.FocusCallback( OnSoldier05Focus ) );
			RegisterFocusCallback( "Soldier06Name", new Engine.Gui.CButton.FocusCallback( OnSoldier06Focus ) );
			RegisterFocusCallback( "Soldier07Name", new Engine.Gui.CButton.FocusCallback( OnSoldier07Focus ) );
			RegisterFocusCallback( "Soldier08Name", new Engine.Gui.CButton.FocusCallback( OnSoldier08Focus ) );

			// Names are built as Soldier0 plus i, which gives the two-digit names Soldier01 to
			// Soldier08 only while i stays below 10. Every detail panel starts hidden, and in the
			// demo only i == 1 keeps its name button enabled, so Soldier02Name to Soldier08Name
			// can't be pressed.
			for ( int i = 1; i <= 8; ++i )
			{
				string template = "Soldier0" + i.ToString();
				HideWindow( template, true );
				EnableButton( template + "Name", i == 1 || !mDemo );
			}

			// Team and full-game panels stay hidden until a soldier gains focus.
			HideWindow( "Team1", true );
			HideWindow( "Team2", true );
			HideWindow( "FullGame", true );

			base.OnOpen( param );

			// Runs after base.OnOpen, so the saved soldier is focused once the base class has
			// finished opening the layer.
			ShowCharacterSelection();
		}

		protected override void OnClose( bool closingAllLayers )
		{
			// Passing null unhooks each handler that OnOpen registered before the layer closes.
			RegisterButtonCallback( "Soldier01Name", null );
			RegisterButtonCallback( "Soldier02Name", null );
			RegisterButtonCallback( "Soldier03Name", null );
			RegisterButtonCallback( "Soldier04Name", null );
			RegisterButtonCallback( "Soldier05Name", null );
			RegisterButtonCallback( "Soldier06Name", null );
			RegisterButtonCallback( "Soldier07Name", null );
			RegisterButtonCallback( "Soldier08Name", null );

			RegisterFocusCallback( "Soldier01Name", null );
			RegisterFocusCallback( "Soldier02Name", null );
			RegisterFocusCallback( "Soldier03Name", null );
			RegisterFocusCallback( "Soldier04Name", null );
			RegisterFocusCallback( "Soldier05Name", null );
			RegisterFocusCallback( "Soldier06Name", null );
			RegisterFocusCallback( "Soldier07Name", null );
			RegisterFocusCallback( "Soldier08Name", null );

			base.OnClose( closingAllLayers );
		}

		public override void Update( Engine.TTime elapsed )
		{
			base.Update( elapsed );
		}

		private void ShowCharacterSelection()
		{
			CProfileData data = GetProfileData();

			if ( null != data )
			{
				// The saved zero-based index written by SelectCharacter is passed straight to
				// MoveFocus; with no profile, focus is left where the base class put it.
				MoveFocus( data.CharacterIndex, true );
			}
		}

		/// <summary>
		/// Without a profile the index is not stored, but the layer still flags saving and closes.
		/// </summary>
		private void SelectCharacter( int index )
		{
			CProfileData data = GetProfileData();

			if ( null != data )
			{
				data.CharacterIndex = index;
			}

			SaveChanges = true;
			CloseThisLayer();
		}

		/// <summary>
		/// Each select handler passes its button's zero-based index, so Soldier01 maps to 0 and
		/// Soldier08 maps to 7.
		/// </summary>
		private void OnSoldier01Selected()
		{
			SelectCharacter( 0 );
		}

		private void OnSoldier02Selected()
		{
			SelectCharacter( 1 );
		}

		private void OnSoldier03Selected()
		{
			SelectCharacter( 2 );
		}

		private void OnSoldier04Selected()
		{
			SelectCharacter( 3 );
		}

		private void OnSoldier05Selected()
		{
			SelectCharacter( 4 );
		}

		private void OnSoldier06Selected()
		{
			SelectCharacter( 5 );
		}

		private void OnSoldier07Selected()
		{
			SelectCharacter( 6 );
		}

		private void OnSoldier08Selected()
		{
			SelectCharacter( 7 );
		}

		/// <summary>
		/// Here soldier is one-based, unlike the zero-based select index. FullGame shows only on
		/// gain, in the demo, for soldiers 2 to 8. Example: Soldier03 gaining focus in the demo
		/// gives !true || 3 &lt;= 1 || !true = false, so FullGame shows, and team 0 shows Team1 and
		/// hides Team2. On focus loss only the soldier panel and FullGame are hidden; the team
		/// panels keep their state.
		/// </summary>
		private void OnSoldierFocus( bool gain, string templateName, int soldier, int team )
		{
			HideWindow( templateName, !gain );
			HideWindow( "FullGame", !gain || soldier <= 1 || !mDemo );

			if ( gain )
			{
				HideWindow( "Team1", 0 != team );
				HideWindow( "Team2", 1 != team );
			}
		}

		/// <summary>
		/// Soldiers 1 to 4 belong to team 0 and soldiers 5 to 8 to team 1.
		/// </summary>
		private void OnSoldier01Focus( bool gain )
		{
			OnSoldierFocus( gain, "Soldier01", 1, 0 );
		}

		private void OnSoldier02Focus( bool gain )
		{
			OnSoldierFocus( gain, "Soldier02", 2, 0 );
		}

		private void OnSoldier03Focus( bool gain )
		{
			OnSoldierFocus( gain, "Soldier03", 3, 0 );
		}

		private void OnSoldier04Focus( bool gain )
		{
			OnSoldierFocus( gain, "Soldier04", 4, 0 );
		}

		private void OnSoldier05Focus( bool gain )
		{
			OnSoldierFocus( gain, "Soldier05", 5, 1 );
		}

		private void OnSoldier06Focus( bool gain )
		{
			OnSoldierFocus( gain, "Soldier06", 6, 1 );
		}

		private void OnSoldier07Focus( bool gain )
		{
			OnSoldierFocus( gain, "Soldier07", 7, 1 );
		}

		private void OnSoldier08Focus( bool gain )
		{
			OnSoldierFocus( gain, "Soldier08", 8, 1 );
		}
	}
}
