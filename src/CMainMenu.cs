/*
 * Main menu that, in the demo build, shows the unlock, help and full-version panels and lets the
 * first active controller buy the full game. After a purchase those panels are hidden, focus is
 * rebuilt and a confirmation dialog opens.
 */
namespace TaskForce2
{
	/// <summary>
	/// Initial game screen.
	/// </summary>
	public class CMainMenu : Engine.Gui.CMenu
	{
		public CMainMenu( Engine.Gui.CLayerParams param )
			: base( param )
		{
		}

		/// <summary>
		/// The three windows are visible only while demo is true.
		/// </summary>
		private void ShowAvailableButtons( bool demo )
		{
			HideWindow( "Unlock", !demo );
			HideWindow( "HelpPanel", !demo );
			HideWindow( "FullVersion", !demo );
		}

		protected override void OnOpen( object param )
		{
			RegisterButtonCallback( "Unlock", new Engine.Gui.CButton.Callback( OnUnlock ) );

			bool demo = Engine.CPlatform.IsDemoVersion;
			ShowAvailableButtons( demo );

			base.OnOpen( null );
		}

		protected override void OnClose( bool closingAllLayers )
		{
			RegisterButtonCallback( "Unlock", null );

			base.OnClose( closingAllLayers );
		}

		public override void Update( Engine.TTime elapsed )
		{
			base.Update( elapsed );
		}

		private void OnUnlock()
		{
			// Only controller slot 0 is asked; with no controller there, or one that can't
			// purchase, the not-allowed dialog opens instead.
			Engine.Input.IController controller = Engine.Input.API.ControllerManager.GetActiveController( 0 );
			if ( null != controller && controller.CanPurchase )
			{
				Engine.CPlatform.ShowMarketplaceDialog( controller.PlayerIndex );
			}
			else
			{
				// Alert about lack of permission.
				Engine.Gui.API.LayerManager.OpenLayer( "PurchaseNotAllowedDialog" );
			}
		}

		protected override void OnGamePurchased()
		{
			base.OnGamePurchased();

			// Focus is cleared and reset because it may still sit on a button that was just
			// hidden.
			ShowAvailableButtons( false );
			ClearFocus();
			ResetFocus();

			Engine.Gui.API.LayerManager.OpenLayer( "PurchaseConfirmationDialog" );
		}
	}
}
