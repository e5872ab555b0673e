// Stand-in for the game's engine, which is not available: string helpers, the platform (a trial
// that no start or setting turns into the full version), reflection and property parsing, the
// error screen, and the API class through which the game reaches the managers.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Engine
{
	public static class CStringHelper
	{
		public static string[] SplitCommaSeparated( string s, bool trim )
		{
			if ( string.IsNullOrEmpty( s ) ) return new string[0];
			string[] parts = s.Split( new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries );
			for ( int i = 0; trim && i < parts.Length; ++i ) parts[i] = parts[i].Trim();
			return parts;
		}

		public static string[] SplitSpaceSeparated( string s )
		{
			return ( s ?? "" ).Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
		}

		public static int StringToInt( string s )
		{
			int value;
			return int.TryParse( s, out value ) ? value : 0;
		}

		public static void CopyNumberDigitsRightAlign( int value, StringBuilder dst )
		{
			string digits = value.ToString();
			int start = dst.Length - digits.Length;
			for ( int i = 0; i < dst.Length; ++i )
			{
				dst[i] = i < start ? ' ' : digits[i - start];
			}
		}

		public static void CopyNumberDigitsLeftAlign( int value, StringBuilder dst, ref int index )
		{
			foreach ( char c in value.ToString() )
			{
				if ( index >= dst.Length ) break;
				dst[index++] = c;
			}
		}

		public static void FillString( char c, StringBuilder dst, int startIndex )
		{
			for ( int i = startIndex; i < dst.Length; ++i ) dst[i] = c;
		}
	}

	public static class CPlatform
	{
		private static bool mDemo = true;

		public static bool IsDemoVersion { get { return mDemo; } }

		/// <summary>
		/// Shows the offer; nothing is sold here.
		/// </summary>
		public static void ShowMarketplaceDialog( Microsoft.Xna.Framework.PlayerIndex player )
		{
			Gui.API.LayerManager.Notice( "Marketplace: full version offered to player " + player + "; no purchase is possible here" );
		}

		/// <summary>
		/// Only a test calls this: it ends the trial and tells the open layers.
		/// </summary>
		public static void Purchase()
		{
			mDemo = false;
			Gui.API.LayerManager.GamePurchased();
		}

		internal static void Reset() { mDemo = true; }
	}

	public static class CReflectionHelper
	{
		private static List<Assembly> mAssemblies = new List<Assembly> { typeof( CReflectionHelper ).Assembly };

		public static void AddCurrentAssembly()
		{
			AddAssembly( Assembly.GetCallingAssembly() );
		}

		public static void AddAssembly( Assembly assembly )
		{
			if ( !mAssemblies.Contains( assembly ) ) mAssemblies.Add( assembly );
		}

		public static object CreateInstance( string className, params object[] args )
		{
			foreach ( Assembly assembly in mAssemblies )
			{
				Type type = assembly.GetType( className );
				if ( type != null ) return Activator.CreateInstance( type, args );
			}
			throw new Exception( "Unknown class " + className );
		}
	}

	/// <summary>
	/// Reads "Name=Value" pairs separated by ';'.
	/// </summary>
	public class CPropertyParser
	{
		private Dictionary<string, string> mValues = new Dictionary<string, string>();

		public CPropertyParser( string data )
		{
			foreach ( string pair in ( data ?? "" ).Split( ';' ) )
			{
				int eq = pair.IndexOf( '=' );
				if ( eq > 0 ) mValues[pair.Substring( 0, eq ).Trim()] = pair.Substring( eq + 1 ).Trim();
			}
		}

		public string GetStringProperty( string name )
		{
			string value;
			return mValues.TryGetValue( name, out value ) ? value : null;
		}

		public bool GetBoolProperty( string name )
		{
			bool value;
			return bool.TryParse( GetStringProperty( name ), out value ) && value;
		}

		public float GetFloatProperty( string name )
		{
			float value;
			return float.TryParse( GetStringProperty( name ), System.Globalization.NumberStyles.Float,
				System.Globalization.CultureInfo.InvariantCulture, out value ) ? value : 0;
		}

		public int GetIntProperty( string name )
		{
			return CStringHelper.StringToInt( GetStringProperty( name ) );
		}
	}

	/// <summary>
	/// The error screen: prints the exception's message.
	/// </summary>
	public class CExceptionHandler : IDisposable
	{
		private Exception mException;

		public CExceptionHandler( Exception e, string fontAsset )
		{
			mException = e;
		}

		public void Run()
		{
			Console.WriteLine( "== Error ==" );
			Console.WriteLine( mException.Message );
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// The managers, as the game reaches them through API.X.
	/// </summary>
	public static class API
	{
		public class LayerManager : Gui.API.LayerManager { }
		public class ControllerManager : Input.API.ControllerManager { }
		public class SessionManager : Online.API.SessionManager { }
		public class SoundPlayer : Audio.API.SoundPlayer { }
		public class ScoreBoardManager : Games.API.ScoreBoardManager { }
	}
}
