// Stand-in for the game's engine, which is not available: time, vector, matrix and angle structs
// with real math, in XNA's conventions (right-handed, Y up, a yaw of 0 looks along -Z and a
// positive yaw turns left).
using System;
using System.Text;

namespace Engine
{
	public struct TTime
	{
		private long mTicks;

		public static TTime FromMilliseconds( int ms ) { TTime t; t.mTicks = ms * 10000L; return t; }
		public static TTime FromSeconds( float seconds ) { TTime t; t.mTicks = (long) ( seconds * 10000000.0 ); return t; }

		public float FloatSeconds { get { return mTicks / 10000000.0f; } }
		public int IntSeconds { get { return (int) ( mTicks / 10000000L ); } }
		public int Milliseconds { get { return (int) ( mTicks / 10000L ); } }

		public static TTime operator +( TTime a, TTime b ) { a.mTicks += b.mTicks; return a; }
		public static bool operator >=( TTime a, TTime b ) { return a.mTicks >= b.mTicks; }
		public static bool operator <=( TTime a, TTime b ) { return a.mTicks <= b.mTicks; }

		public override string ToString() { return Milliseconds + " ms"; }

		public void GetAsStopWatch( out int minutes, out int seconds, out int millis )
		{
			int ms = Milliseconds;
			minutes = ms / 60000;
			seconds = ms / 1000 % 60;
			millis = ms % 1000;
		}

		/// <summary>
		/// Writes "mm:ss" over the first five characters of the text.
		/// </summary>
		public void GetAsStopWatch( StringBuilder text )
		{
			int minutes, seconds, millis;
			GetAsStopWatch( out minutes, out seconds, out millis );
			string s = string.Format( "{0:00}:{1:00}", minutes, seconds );
			for ( int i = 0; i < s.Length; ++i )
			{
				if ( i < text.Length ) text[i] = s[i]; else text.Append( s[i] );
			}
		}
	}

	public struct TVector2
	{
		public float X { get; set; }
		public float Y { get; set; }

		public TVector2( float x, float y ) : this() { X = x; Y = y; }
	}

	public struct TVector3
	{
		public float X { get; set; }
		public float Y { get; set; }
		public float Z { get; set; }

		public TVector3( float x, float y, float z ) : this() { X = x; Y = y; Z = z; }
		public TVector3( TVector3 v ) : this( v.X, v.Y, v.Z ) { }

		public float Length { get { return (float) Math.Sqrt( X * X + Y * Y + Z * Z ); } }

		public TVector3 GetNormalized()
		{
			float length = Length;
			return length > 0 ? this * ( 1.0f / length ) : this;
		}

		public void Normalize() { this = GetNormalized(); }

		public TVector3 Lerp( TVector3 to, float t ) { return this + ( to - this ) * t; }

		public float Dot( TVector3 v ) { return X * v.X + Y * v.Y + Z * v.Z; }

		public TVector3 Cross( TVector3 v ) { return new TVector3( Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X ); }

		/// <summary>
		/// The yaw that looks along this vector.
		/// </summary>
		public TAngle AngleXZ { get { return TAngle.FromRadians( (float) Math.Atan2( -X, -Z ) ); } }

		public static TVector3 operator +( TVector3 a, TVector3 b ) { return new TVector3( a.X + b.X, a.Y + b.Y, a.Z + b.Z ); }
		public static TVector3 operator -( TVector3 a, TVector3 b ) { return new TVector3( a.X - b.X, a.Y - b.Y, a.Z - b.Z ); }
		public static TVector3 operator *( TVector3 a, float f ) { return new TVector3( a.X * f, a.Y * f, a.Z * f ); }

		public override string ToString() { return string.Format( "({0:0.00}, {1:0.00}, {2:0.00})", X, Y, Z ); }
	}

	public struct TMatrix
	{
		public TVector3 Right { get; private set; }
		public TVector3 Up { get; private set; }
		public TVector3 Forward { get; private set; }
		public TVector3 Translation { get; private set; }

		public static TMatrix Identity
		{
			get { return CreateWorld( new TVector3(), new TVector3( 0, 0, -1 ) ); }
		}

		public static TMatrix CreateWorld( TVector3 position, TVector3 forward )
		{
			TMatrix m = new TMatrix();
			m.Forward = forward.GetNormalized();
			m.Right = m.Forward.Cross( new TVector3( 0, 1, 0 ) ).GetNormalized();
			m.Up = m.Right.Cross( m.Forward );
			m.Translation = position;
			return m;
		}
	}

	public struct TAngle
	{
		public enum EUnits { Degrees, Radians, Minutes, Seconds }

		private float mDegrees;

		public TAngle( float degrees ) { mDegrees = degrees; }

		public TAngle( float value, EUnits units )
		{
			switch ( units )
			{
			case EUnits.Radians: mDegrees = value * 180.0f / CMath.Pi; break;
			case EUnits.Minutes: mDegrees = value / 60.0f; break;
			case EUnits.Seconds: mDegrees = value / 3600.0f; break;
			default: mDegrees = value; break;
			}
		}

		public static TAngle FromRadians( float radians ) { return new TAngle( radians, EUnits.Radians ); }

		public float Radians { get { return mDegrees * CMath.Pi / 180.0f; } }

		/// <summary>
		/// In [0, 360) when positive, else in (-180, 180].
		/// </summary>
		public float ToDegrees( bool positive )
		{
			float d = mDegrees % 360.0f;
			if ( d < 0 ) d += 360.0f;
			return ( !positive && d > 180.0f ) ? d - 360.0f : d;
		}

		/// <summary>
		/// to - from, wrapped into (-180, 180].
		/// </summary>
		public static TAngle GetShortestDistance( TAngle from, TAngle to )
		{
			return new TAngle( new TAngle( to.mDegrees - from.mDegrees ).ToDegrees( false ) );
		}

		public static TAngle operator +( TAngle a, TAngle b ) { return new TAngle( a.mDegrees + b.mDegrees ); }
	}

	public static class CMath
	{
		public const float Pi = (float) Math.PI;

		public static int Clamp( int value, int min, int max ) { return Math.Max( min, Math.Min( max, value ) ); }
		public static float Clamp( float value, float min, float max ) { return Math.Max( min, Math.Min( max, value ) ); }
		public static int Max( int a, int b ) { return Math.Max( a, b ); }
		public static float Max( float a, float b ) { return Math.Max( a, b ); }
		public static float Abs( float value ) { return Math.Abs( value ); }
		public static int Sign( float value ) { return Math.Sign( value ); }
		public static float Sin( float radians ) { return (float) Math.Sin( radians ); }
	}
}
