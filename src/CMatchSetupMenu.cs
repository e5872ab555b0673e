/*
 * Base setup menu for a match that receives an IGameMode as its open parameter and writes spinner
 * choices such as difficulty, time limit, score limit and arena into it. When param is not an
 * IGameMode, GameMode is null and every handler skips its change. The character setup layer is
 * opened on request and then polled in Update; once that layer is gone, the
 * OnCloseCharacterSetupMenu hook runs. Starting closes this layer and starts the level, while
 * cancelling tells the game mode that setup was cancelled and then closes the layer.
 */
using System;

using Engine.Games.Action;

namespace TaskForce2
{
	/// <summary>
	/// Match setup screen.
	/// </summary>
	public class CMatchSetupMenu : Engine.Gui.CMenu
	{
		/// <summary>
		/// Set in OnOpen; null before the first open.
		/// </summary>
		private string mCharacterSetupMenuName;
		protected IGameMode GameMode { get; private set; }
		/// <summary>
		/// True from opening the character layer until Update sees it closed or OnStartMatch closes
		/// it.
		/// </summary>
		protected bool CharacterSetupScreenIsOpen { get; private set; }

		public CMatchSetupMenu( Engine.Gui.CLayerParams param )
			: base( param )
		{
			GameMode = null;
		}

		protected override void OnOpen( object param )
		{
			RegisterButtonCallback( "StartMatch", new Engine.Gui.CButton.Callback( OnStartMatch ) );
			RegisterButtonCallback( "CharacterSetup", new Engine.Gui.CButton.Callback( OnOpenCharacterSetupMenu ) );

			RegisterSpinnerCallback( "Difficulty", new Engine.Gui.CSpinner.Callback( OnDifficultySelection ) );
			RegisterSpinnerCallback( "TimeLimit", new Engine.Gui.CSpinner.Callback( OnTimeLimitSelection ) );
			RegisterSpinnerCallback( "ScoreLimit", new Engine.Gui.CSpinner.Callback( OnScoreLimitSelection ) );
			RegisterSpinnerCallback( "Lighting", new Engine.Gui.CSpinner.Callback( OnLightingSelection ) );

			CharacterSetupScreenIsOpen = false;
			GameMode = param as IGameMode;

			// The character screen is the same with or without a game mode.
			mCharacterSetupMenuName = "CharacterSetupScreen";

			HideWindow( "StartMatch", false );
			HideWindow( "JoinMatch", true );
			HideWindow( "SessionType", true );
			HideWindow( "MatchType", true );
			HideWindow( "Difficulty", false );

			base.OnOpen( null );
		}

		protected override void OnClose( bool closingAllLayers )
		{
			RegisterButtonCallback( "StartMatch", null );
			RegisterButtonCallback( "CharacterSetup", null );

			RegisterSpinnerCallback( "Difficulty", null );
			RegisterSpinnerCallback( "TimeLimit", null );
			RegisterSpinnerCallback( "ScoreLimit", null );
			RegisterSpinnerCallback( "Lighting", null );

			// Bye the reference...
			GameMode = null;

			base.OnClose( closingAllLayers );
		}

		protected override void OnCancel( Engine.Input.TAction action, Engine.Input.EControllerId controllerId )
		{
			// Base handling runs first, then the game mode is told, and only then does the layer
			// close.
			base.OnCancel( action, controllerId );

			if ( null != GameMode )
			{
				GameMode.OnCancelLevelSetup();
			}

			CloseThisLayer();
		}

		public override void Update( Engine.TTime elapsed )
		{
			base.Update( elapsed );

			// This menu learns the character layer has closed by polling, so the hook fires on the
			// first update after that layer is gone.
			if ( CharacterSetupScreenIsOpen )
			{
				if ( !Engine.Gui.API.LayerManager.LayerIsOpen( mCharacterSetupMenuName ) )
				{
					CharacterSetupScreenIsOpen = false;
					OnCloseCharacterSetupMenu();
				}
			}
		}

		protected virtual void OnStartMatch()
		{
			// Closing the character layer here also clears the flag, so Update won't fire the
			// close hook for it.
			if ( CharacterSetupScreenIsOpen )
			{
				Engine.Gui.API.LayerManager.CloseLayer( mCharacterSetupMenuName );
				CharacterSetupScreenIsOpen = false;
			}

			if ( null != GameMode )
			{
				GameMode.StartLevel();
			}

			// The StartMatch callback is dropped before closing, so further presses no longer
			// reach this handler.
			RegisterButtonCallback( "StartMatch", null );
			CloseThisLayer();
		}

		protected virtual void OnOpenCharacterSetupMenu()
		{
			Engine.Gui.API.LayerManager.OpenLayer( mCharacterSetupMenuName );
			CharacterSetupScreenIsOpen = true;
		}

		protected virtual void OnCloseCharacterSetupMenu()
		{
		}

		protected virtual void OnMatchTypeSelection( Engine.Gui.CSpinner spinner, int spinnerValue )
		{
			if ( null != GameMode )
			{
				// retain reference to arena
				string arenaName = GameMode.CurrentLevelParams.ArenaName;

				// SelectLevel may replace CurrentLevelParams, so the arena name set by the
				// lighting spinner is read before and copied back after.
				GameMode.SelectLevel( spinnerValue );

				GameMode.CurrentLevelParams.ArenaName = arenaName;
			}
		}

		private void OnDifficultySelection( Engine.Gui.CSpinner spinner, int spinnerValue )
		{
			if ( null != GameMode )
			{
				// The spinner's index is stored directly as the difficulty.
				GameMode.CurrentLevelParams.Difficulty = spinnerValue;
			}
		}

		protected virtual void OnTimeLimitSelection( Engine.Gui.CSpinner spinner, int spinnerValue )
		{
			if ( null != GameMode )
			{
				// The value comes from the label, not the index: the first space-separated token
				// is read as minutes, so a label starting with 5 gives 5 * 60 * 1000 = 300000 ms.
				string[] value = Engine.CStringHelper.SplitSpaceSeparated( spinner.CurrentLabel );
				int minutes = Engine.CStringHelper.StringToInt( value[0] );
				GameMode.LevelTimeLimit = Engine.TTime.FromMilliseconds( minutes * 60 * 1000 );
			}
		}

		protected virtual void OnScoreLimitSelection( Engine.Gui.CSpinner spinner, int spinnerValue )
		{
			if ( null != GameMode )
			{
				string[] value = Engine.CStringHelper.SplitSpaceSeparated( spinner.CurrentLabel );
				// Same label parsing as the time limit, with the first token used as the score
				// limit as is.
				GameMode.LevelScoreLimit = Engine.CStringHelper.StringToInt( value[0] );
			}
		}

		protected virtual void OnLightingSelection( Engine.Gui.CSpinner spinner, int spinnerValue )
		{
			if ( null != GameMode )
			{
				// The spinner index selects the arena from the database; if no arena comes back,
				// the current name is kept.
				Engine.Games.CArenaParams arena = Engine.Games.Action.CDatabase.Singleton.GetArenaParams( spinnerValue );
				if ( null != arena )
				{
					GameMode.CurrentLevelParams.ArenaName = arena.ArenaName;
				}
			}
		}
	}
}
