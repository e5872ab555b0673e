/*
 * Configures the shared scoreboard layer's scroll delay, row formats and description label, and
 * maps its visibility hooks onto named windows. Accept is routed to the cancel handler, and the Y
 * button toggles between the local and global lists after the base handler runs. Closing forces a
 * garbage collection once the base close has finished.
 */
using System;
using Engine;
using Engine.Input;
using Engine.Input.API;
using Engine.Logic;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Games.API;
using Engine.Games;

namespace TaskForce2
{
	/// <summary>
	/// 
	/// </summary>
	public class CScoreBoardScreen : CScoreBoardLayer
	{
		
		#region --- Attributes ---

		#endregion

		#region --- Constructor ---
	
		/// <summary>
		/// 
		/// </summary>
		public CScoreBoardScreen( CLayerParams param )
			: base( param )
		{
			this.ScrollingDelay = TTime.FromMilliseconds( 70 );
			// Rows are rank right-aligned in 3 characters, name left-aligned in 16 and score
			// right-aligned in 9; rank 7 renders as two spaces and then 7.
			this.ScoreDisplayFormat = "{0,3}  {1,-16}  {2,9}";
			// The time rows keep the same rank and name columns, but the time has no fixed width.
			this.TimeDisplayFormat = "{0,3}  {1,-16}  {2}";
			this.ScoreBoardDescriptionLabel = "Description";
		}

		#endregion
        
		#region --- Methods ---

		#region --- CLayer virtual methods ---
        
		protected override void OnOpen( object param )
		{
			base.OnOpen( param );
		}

		protected override void OnClose( bool closingAllLayers )
		{
			base.OnClose( closingAllLayers );

			// Runs after the base close, so objects released by it can be collected.
			GC.Collect();
		}
		#endregion

		#region --- Update ---
		
		/// <summary>
		/// 
		/// </summary>
		public override void Update( TTime elapsed )
		{
			base.Update( elapsed );
            
		}
		#endregion

		#region --- Input control ---

		protected override void OnAccept( TAction action, EControllerId controllerId )
		{
			this.OnCancel( action, controllerId );
		}

		protected override void OnYButtonPressed( TAction action, EControllerId controllerId )
		{
			base.OnYButtonPressed( action, controllerId );

			this.ToggleLocalGlobal();
		}
		#endregion

		#region  --- Updatable display ---

		protected override void ShowUpArrow( bool show )
		{
			this.HideWindow( "UpArrow", !show );
		}

		protected override void ShowDownArrow( bool show )
		{
			this.HideWindow( "DownArrow", !show );
		}

		protected override void UpdateTitle( bool showingGlobal )
		{
			// Exactly one title and one toggle hint are visible. In global mode the global title
			// shows with the hint to switch to local; local mode shows the reverse.
			this.HideWindow( "GlobalTitle", !showingGlobal );
			this.HideWindow( "LocalTitle", showingGlobal );
			this.HideWindow( "ToggleLocal", !showingGlobal );
			this.HideWindow( "ToggleGlobal", showingGlobal );
		}

		#endregion
      
		#endregion

	}
}
