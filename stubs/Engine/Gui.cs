// Stand-in for the game's engine, which is not available: layers built from the data file, their
// windows (buttons, labels, spinners, plain windows), focus and spinners, and the layer stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Engine.Input;

namespace Engine.Gui
{
	public class CLayerParams
	{
		public string Name { get; private set; }
		public string ClassName { get; private set; }
		public string CustomData { get; private set; }
		internal XElement Element { get; private set; }

		internal CLayerParams( XElement element )
		{
			Element = element;
			Name = (string) element.Attribute( "Name" );
			ClassName = (string) element.Attribute( "Class" );
			CustomData = (string) element.Attribute( "CustomData" ) ?? "";
		}
	}

	public class CWindow
	{
		public string Name { get; private set; }
		public bool Visible { get; set; }
		public string TextureName { get; set; }
		public int TextureWidth { get; private set; }
		public int TextureHeight { get; private set; }

		internal CWindow( XElement element )
		{
			Name = (string) element.Attribute( "Name" );
			Visible = !( (bool?) element.Attribute( "Hidden" ) ?? false );
			TextureName = (string) element.Attribute( "Texture" );
			TextureWidth = (int?) element.Attribute( "TextureWidth" ) ?? 0;
			TextureHeight = (int?) element.Attribute( "TextureHeight" ) ?? 0;
		}

		internal virtual string Describe()
		{
			return Name + ( string.IsNullOrEmpty( TextureName ) ? "" : " (" + TextureName + ")" );
		}
	}

	public class CLabel : CWindow
	{
		public StringBuilder Text { get; set; }

		internal CLabel( XElement element ) : base( element )
		{
			string text = (string) element.Attribute( "Text" ) ?? "";
			Text = new StringBuilder( text.PadRight( (int?) element.Attribute( "Length" ) ?? 0 ) );
		}

		internal override string Describe() { return Name + ": " + Text.ToString().TrimEnd(); }
	}

	public class CButton : CWindow
	{
		public delegate void Callback();
		public delegate void FocusCallback( bool gain );

		internal bool Enabled = true;
		internal string Opens;
		internal Callback OnPress;
		internal FocusCallback OnFocus;

		internal CButton( XElement element ) : base( element )
		{
			Opens = (string) element.Attribute( "Opens" );
		}

		internal override string Describe() { return "[" + Name + "]" + ( Enabled ? "" : " (locked)" ); }
	}

	public class CSpinner : CWindow
	{
		public delegate void Callback( CSpinner spinner, int spinnerValue );

		private string[] mLabels;
		internal Callback OnChange;

		internal CSpinner( XElement element ) : base( element )
		{
			mLabels = ( (string) element.Attribute( "Labels" ) ?? "" ).Split( '|' );
			CurrentIndex = (int?) element.Attribute( "Index" ) ?? 0;
		}

		public int CurrentIndex { get; set; }
		public string CurrentLabel { get { return mLabels[CMath.Clamp( CurrentIndex, 0, mLabels.Length - 1 )]; } }
		internal int Count { get { return mLabels.Length; } }

		internal override string Describe() { return Name + ": < " + CurrentLabel + " >"; }
	}

	/// <summary>
	/// A layer on the stack, with its windows from the data file.
	/// </summary>
	public class CLayer
	{
		internal List<CWindow> mWindows = new List<CWindow>();

		public string Name { get; private set; }
		public CLayerParams Params { get; private set; }
		public bool IsOpen { get; internal set; }
		public bool IsFadingOut { get { return false; } }

		public CLayer( CLayerParams param )
		{
			Name = param.Name;
			Params = param;
			foreach ( XElement element in param.Element.Elements() )
			{
				switch ( element.Name.LocalName )
				{
				case "Button": mWindows.Add( new CButton( element ) ); break;
				case "Label": mWindows.Add( new CLabel( element ) ); break;
				case "Spinner": mWindows.Add( new CSpinner( element ) ); break;
				case "Window": mWindows.Add( new CWindow( element ) ); break;
				}
			}
		}

		protected internal virtual void OnOpen( object param ) { }
		protected internal virtual void OnClose( bool closingAllLayers ) { }
		public virtual void Update( TTime elapsed ) { }
		protected internal virtual void OnGamePurchased() { }
		protected internal virtual void OnAccept( TAction action, EControllerId controllerId ) { }
		protected internal virtual void OnCancel( TAction action, EControllerId controllerId ) { }
		protected internal virtual void OnXButtonPressed( TAction action, EControllerId controllerId ) { }
		protected internal virtual void OnYButtonPressed( TAction action, EControllerId controllerId ) { }
		internal virtual void OnDirection( EButton button ) { }

		/// <summary>
		/// The labels whose names start with the prefix (list rows), in data order.
		/// </summary>
		internal List<CLabel> GetRows( string prefix )
		{
			return mWindows.OfType<CLabel>().Where( w => w.Name.StartsWith( prefix ) ).ToList();
		}

		public CWindow GetWindow( string name )
		{
			return mWindows.FirstOrDefault( w => w.Name == name );
		}

		public void HideWindow( string name, bool hide )
		{
			CWindow window = GetWindow( name );
			if ( window != null ) window.Visible = !hide;
		}

		public void ChangeLabelText( string label, string text )
		{
			CLabel window = GetWindow( label ) as CLabel;
			if ( window != null ) window.Text = new StringBuilder( text ?? "" );
		}

		public void ChangeLabelText( string label, StringBuilder text )
		{
			ChangeLabelText( label, text.ToString() );
		}

		public void CloseThisLayer()
		{
			API.LayerManager.CloseLayer( Name );
		}

		internal virtual bool IsFocused( CWindow window ) { return false; }
	}

	/// <summary>
	/// A layer with focus over its buttons and spinners.
	/// </summary>
	public class CMenu : CLayer
	{
		private CWindow mFocus;
		internal TTime mScrollTime;

		public TTime ScrollingDelay { get; set; }
		public bool SaveChanges { get; set; }

		public CMenu( CLayerParams param ) : base( param )
		{
			ScrollingDelay = TTime.FromMilliseconds( 250 );
		}

		/// <summary>
		/// Spinners report their current value, then the first button or spinner takes the focus.
		/// </summary>
		protected internal override void OnOpen( object param )
		{
			base.OnOpen( param );
			foreach ( CSpinner spinner in mWindows.OfType<CSpinner>() )
			{
				if ( spinner.OnChange != null ) spinner.OnChange( spinner, spinner.CurrentIndex );
			}
			ResetFocus();
		}

		public void RegisterButtonCallback( string button, CButton.Callback callback )
		{
			CButton window = GetWindow( button ) as CButton;
			if ( window != null ) window.OnPress = callback;
		}

		public void RegisterFocusCallback( string button, CButton.FocusCallback callback )
		{
			CButton window = GetWindow( button ) as CButton;
			if ( window != null ) window.OnFocus = callback;
		}

		public void RegisterSpinnerCallback( string spinner, CSpinner.Callback callback )
		{
			CSpinner window = GetWindow( spinner ) as CSpinner;
			if ( window != null ) window.OnChange = callback;
		}

		public void EnableButton( string button, bool enable )
		{
			CButton window = GetWindow( button ) as CButton;
			if ( window != null ) window.Enabled = enable;
		}

		/// <summary>
		/// A locked (disabled) button takes the focus but not a press.
		/// </summary>
		private bool CanFocus( CWindow window )
		{
			return window.Visible && ( window is CButton || window is CSpinner );
		}

		private void SetFocus( CWindow window, bool notify )
		{
			CButton old = mFocus as CButton;
			mFocus = window;
			if ( notify && old != null && old.OnFocus != null ) old.OnFocus( false );
			CButton button = window as CButton;
			if ( notify && button != null && button.OnFocus != null ) button.OnFocus( true );
		}

		/// <summary>
		/// Focuses the index-th button or spinner in data order.
		/// </summary>
		public void MoveFocus( int index, bool notify )
		{
			List<CWindow> items = mWindows.Where( w => w is CButton || w is CSpinner ).ToList();
			if ( index >= 0 && index < items.Count ) SetFocus( items[index], notify );
		}

		public void ClearFocus()
		{
			SetFocus( null, true );
		}

		public void ResetFocus()
		{
			SetFocus( mWindows.FirstOrDefault( CanFocus ), true );
		}

		internal override bool IsFocused( CWindow window ) { return window == mFocus; }

		internal override void OnDirection( EButton direction )
		{
			CSpinner spinner = mFocus as CSpinner;
			if ( direction == EButton.Up || direction == EButton.Down )
			{
				int step = direction == EButton.Down ? 1 : -1;
				for ( int i = mWindows.IndexOf( mFocus ) + step; i >= 0 && i < mWindows.Count; i += step )
				{
					if ( CanFocus( mWindows[i] ) ) { SetFocus( mWindows[i], true ); break; }
				}
			}
			else if ( spinner != null )
			{
				int index = CMath.Clamp( spinner.CurrentIndex + ( direction == EButton.Right ? 1 : -1 ), 0, spinner.Count - 1 );
				if ( index != spinner.CurrentIndex )
				{
					spinner.CurrentIndex = index;
					if ( spinner.OnChange != null ) spinner.OnChange( spinner, index );
				}
			}
		}

		/// <summary>
		/// A presses the focused button, unless locked: its callback, else the layer it opens.
		/// </summary>
		internal void Press( TAction action, EControllerId controllerId )
		{
			CButton button = mFocus as CButton;
			if ( button == null || !CanFocus( button ) ) OnAccept( action, controllerId );
			else if ( button.Enabled && button.OnPress != null ) button.OnPress();
			else if ( button.Enabled && button.Opens != null ) API.LayerManager.OpenLayer( button.Opens );
		}
	}

	/// <summary>
	/// A plain dialog or overlay: A or B closes it.
	/// </summary>
	public class CDialog : CMenu
	{
		public CDialog( CLayerParams param ) : base( param ) { }

		protected internal override void OnAccept( TAction action, EControllerId controllerId ) { CloseThisLayer(); }
		protected internal override void OnCancel( TAction action, EControllerId controllerId ) { CloseThisLayer(); }
	}
}

namespace Engine.Gui.API
{
	public class LayerManager
	{
		private static Dictionary<string, CLayer> mLayers;
		private static List<CLayer> mStack;
		private static List<string> mNotices;

		internal static void Reset( IEnumerable<CLayerParams> layers )
		{
			mLayers = new Dictionary<string, CLayer>();
			mStack = new List<CLayer>();
			mNotices = new List<string>();
			foreach ( CLayerParams param in layers )
			{
				mLayers[param.Name] = (CLayer) CReflectionHelper.CreateInstance( param.ClassName, param );
			}
		}

		public static CLayer GetLayer( string name )
		{
			CLayer layer;
			return name != null && mLayers.TryGetValue( name, out layer ) ? layer : null;
		}

		public static bool OpenLayer( string name ) { return OpenLayer( name, null ); }

		public static bool OpenLayer( string name, object param )
		{
			CLayer layer = GetLayer( name );
			if ( layer == null ) throw new Exception( "Unknown layer " + name );
			return OpenLayer( layer, param );
		}

		public static bool OpenLayer( CLayer layer ) { return OpenLayer( layer, null ); }

		private static bool OpenLayer( CLayer layer, object param )
		{
			if ( layer.IsOpen ) return false;
			layer.IsOpen = true;
			mStack.Add( layer );
			layer.OnOpen( param );
			return true;
		}

		public static bool CloseLayer( string name )
		{
			CLayer layer = GetLayer( name );
			if ( layer == null || !layer.IsOpen ) return false;
			layer.IsOpen = false;
			mStack.Remove( layer );
			layer.OnClose( false );
			return true;
		}

		public static bool LayerIsOpen( string name )
		{
			CLayer layer = GetLayer( name );
			return layer != null && layer.IsOpen;
		}

		/// <summary>
		/// Closes every layer above the given one, top first.
		/// </summary>
		public static void CloseLayersAbove( CLayer layer )
		{
			while ( mStack.Count > 0 && mStack[mStack.Count - 1] != layer && mStack.Contains( layer ) )
			{
				CloseLayer( mStack[mStack.Count - 1].Name );
			}
		}

		public static IEnumerable<CLayer> OpenLayers { get { return mStack.ToList(); } }

		public static CLayer TopLayer { get { return mStack.Count > 0 ? mStack[mStack.Count - 1] : null; } }

		public static void Notice( string text ) { mNotices.Add( text ); }

		internal static void GamePurchased()
		{
			foreach ( CLayer layer in mStack.ToList() ) layer.OnGamePurchased();
		}

		internal static void Update( TTime elapsed )
		{
			foreach ( CLayer layer in mStack.ToList() )
			{
				if ( layer.IsOpen ) layer.Update( elapsed );
			}
		}

		/// <summary>
		/// The top layer takes the frame's presses; a held stick scrolls a menu once a delay.
		/// </summary>
		internal static void HandleInput( IController controller, TTime elapsed )
		{
			CLayer top = TopLayer;
			if ( top == null ) return;
			EControllerId id = EControllerId.ControllerId1;
			CMenu menu = top as CMenu;
			if ( menu != null && CMath.Abs( controller.LeftStick.Y ) > 0.5f )
			{
				menu.mScrollTime = menu.mScrollTime + elapsed;
				if ( menu.mScrollTime >= menu.ScrollingDelay )
				{
					menu.mScrollTime = new TTime();
					top.OnDirection( controller.LeftStick.Y > 0 ? EButton.Up : EButton.Down );
				}
			}
			foreach ( EButton button in new[] { EButton.Up, EButton.Down, EButton.Left, EButton.Right } )
			{
				if ( controller.IsPressed( button ) ) top.OnDirection( button );
			}
			if ( controller.IsPressed( EButton.A ) )
			{
				if ( menu != null ) menu.Press( new TAction( EButton.A ), id ); else top.OnAccept( new TAction( EButton.A ), id );
			}
			else if ( controller.IsPressed( EButton.B ) ) top.OnCancel( new TAction( EButton.B ), id );
			else if ( controller.IsPressed( EButton.X ) ) top.OnXButtonPressed( new TAction( EButton.X ), id );
			else if ( controller.IsPressed( EButton.Y ) ) top.OnYButtonPressed( new TAction( EButton.Y ), id );
		}

		/// <summary>
		/// The open layers, top last, then the visible windows of the topmost layer that has any.
		/// </summary>
		internal static void Print( StringBuilder screen )
		{
			screen.AppendLine( "Layers: " + string.Join( " > ", mStack.Select( l => l.Name ) ) );
			for ( int i = mStack.Count - 1; i >= 0; --i )
			{
				List<CWindow> visible = mStack[i].mWindows.Where( w => w.Visible ).ToList();
				if ( visible.Count == 0 ) continue;
				foreach ( CWindow window in visible )
				{
					screen.AppendLine( ( mStack[i].IsFocused( window ) ? "  > " : "    " ) + window.Describe() );
				}
				break;
			}
			foreach ( string notice in mNotices ) screen.AppendLine( notice );
			mNotices.Clear();
		}
	}
}
