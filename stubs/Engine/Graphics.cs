// Stand-in for the game's engine, which is not available: cameras that keep their position and
// rotation, and particle emitters that keep their rate; nothing is rendered.
using System;
using System.Collections.Generic;

namespace Engine.Graphics
{
	public interface ICamera
	{
		string Name { get; }
	}

	public class CCameraRotation
	{
		public TAngle Yaw;
		public TAngle Pitch;
		public TAngle Roll;

		/// <summary>
		/// A yaw of 0 looks along -Z, a positive yaw turns left and a positive pitch looks down.
		/// </summary>
		public TVector3 LookAtVector
		{
			get
			{
				float yaw = Yaw.Radians, pitch = Pitch.Radians;
				return new TVector3( (float) ( -Math.Sin( yaw ) * Math.Cos( pitch ) ), (float) -Math.Sin( pitch ),
					(float) ( -Math.Cos( yaw ) * Math.Cos( pitch ) ) );
			}
		}

		public TVector3 RightVector
		{
			get { return new TVector3( (float) Math.Cos( Yaw.Radians ), 0, (float) -Math.Sin( Yaw.Radians ) ); }
		}
	}

	public interface IFirstPersonShooterCamera : ICamera
	{
		void ResetRotation();
		int ListenerIndex { set; }
		TVector3 Position { get; set; }
		bool Enabled { get; }
		TVector3 Offset { get; }
		CCameraRotation Rotation { get; }
		TVector3 RightVector { get; }
		void LookHorizontal( TAngle increment, bool relative );
		void LookVertical( TAngle increment, bool relative, bool clamp );
		bool SphereInFrustum( TVector3 center, float radius );
		bool CapsuleInFrustum( TVector3 position, float height, float radius );
		void Roll( TAngle angle, bool relative );
	}

	public class CCamera : IFirstPersonShooterCamera
	{
		private const float mMaxPitch = 80.0f;

		public string Name { get; private set; }
		public int ListenerIndex { get; set; }
		public TVector3 Position { get; set; }
		public bool Enabled { get; set; }
		public TVector3 Offset { get; private set; }
		public CCameraRotation Rotation { get; private set; }
		public TVector3 RightVector { get { return Rotation.RightVector; } }

		public CCamera( string name, TVector3 offset )
		{
			Name = name;
			Offset = offset;
			Rotation = new CCameraRotation();
		}

		public void ResetRotation()
		{
			Rotation = new CCameraRotation();
		}

		public void LookHorizontal( TAngle increment, bool relative )
		{
			Rotation.Yaw = relative ? Rotation.Yaw + increment : increment;
		}

		public void LookVertical( TAngle increment, bool relative, bool clamp )
		{
			TAngle pitch = relative ? Rotation.Pitch + increment : increment;
			float degrees = pitch.ToDegrees( false );
			Rotation.Pitch = new TAngle( clamp ? CMath.Clamp( degrees, -mMaxPitch, mMaxPitch ) : degrees );
		}

		public void Roll( TAngle angle, bool relative )
		{
			Rotation.Roll = relative ? Rotation.Roll + angle : angle;
		}

		/// <summary>
		/// Inside a 90 degree cone around the look direction, widened by the radius.
		/// </summary>
		public bool SphereInFrustum( TVector3 center, float radius )
		{
			TVector3 to = center - Position;
			float distance = to.Length;
			return distance <= radius || to.GetNormalized().Dot( Rotation.LookAtVector ) >= Math.Cos( Math.PI / 4 ) - radius / distance;
		}

		public bool CapsuleInFrustum( TVector3 position, float height, float radius )
		{
			return SphereInFrustum( position + new TVector3( 0, height * 0.5f, 0 ), Math.Max( radius, height * 0.5f ) );
		}
	}

	public interface IParticleEmitter
	{
		string Name { get; }
		float Rate { get; set; }
		TVector3 Position { get; set; }
	}

	public class CParticleEmitter : IParticleEmitter
	{
		public string Name { get; private set; }
		public float Rate { get; set; }
		public TVector3 Position { get; set; }

		public CParticleEmitter( string name, TVector3 position )
		{
			Name = name;
			Position = position;
		}
	}
}

namespace Engine.Graphics.API
{
	public static class SceneManager
	{
		private static List<IParticleEmitter> mEmitters = new List<IParticleEmitter>();

		internal static void Reset() { mEmitters.Clear(); }

		public static IParticleEmitter CreateParticleEmitter( string particleSystem, TVector3 position )
		{
			IParticleEmitter emitter = new CParticleEmitter( particleSystem, position );
			mEmitters.Add( emitter );
			return emitter;
		}

		public static IEnumerable<IParticleEmitter> Emitters { get { return mEmitters; } }
	}
}
