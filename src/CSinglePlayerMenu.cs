using System;

using Engine.Gui;
using Engine.Input;

namespace TaskForce2
{
	/// <summary>
	/// Single player match. You can configure different things to play against
	/// the CPU: difficulty level, time limit, score limit, lighting, and your
	/// own character.
	/// </summary>
	public class CSinglePlayerMenu : CMatchSetupMenu
	{
		public CSinglePlayerMenu( CLayerParams param )
			: base( param )
		{
		}

		protected override void OnOpen( object param )
		{
			base.OnOpen( param );
		}

		protected override void OnClose( bool closingAllLayers )
		{
			base.OnClose( closingAllLayers );
		}

		protected override void OnCancel( Engine.Input.TAction action, EControllerId controllerId )
		{
			base.OnCancel( action, controllerId );
		}
	}
}
