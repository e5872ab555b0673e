// Stand-in for the game's engine, which is not available: character capsules, the arena's box as
// scenery, collision filters between groups, and ray casts against them.
using System;
using System.Collections.Generic;

namespace Engine.Physics
{
	public class CPhysicsManager
	{
		public enum ECollisionFilterId
		{
			Npc,
			Bullet,
			Player
		}
	}

	public interface ICollisionData
	{
		bool IsCharacterController { get; }
		int BodyId { get; }
		TVector3 ContactPoint { get; }
	}

	public class CCollisionData : ICollisionData
	{
		public bool IsCharacterController { get; set; }
		public int BodyId { get; set; }
		public TVector3 ContactPoint { get; set; }
	}

	/// <summary>
	/// An upright capsule standing on Position, taken as a cylinder.
	/// </summary>
	public class CCapsule
	{
		public int BodyId;
		public CPhysicsManager.ECollisionFilterId Filter;
		public TVector3 Position;
		public float Height;
		public float Radius;
		public bool Enabled = true;

		internal bool Contains( TVector3 point )
		{
			float dx = point.X - Position.X, dz = point.Z - Position.Z;
			return dx * dx + dz * dz <= Radius * Radius && point.Y >= Position.Y && point.Y <= Position.Y + Height;
		}

		/// <summary>
		/// The distance along the ray to the capsule's side, top or bottom, or -1.
		/// </summary>
		internal float Intersect( TVector3 from, TVector3 direction )
		{
			float best = -1;
			float ox = from.X - Position.X, oz = from.Z - Position.Z;
			float a = direction.X * direction.X + direction.Z * direction.Z;
			float b = 2 * ( ox * direction.X + oz * direction.Z );
			float c = ox * ox + oz * oz - Radius * Radius;
			float disc = b * b - 4 * a * c;
			if ( a > 0 && disc >= 0 )
			{
				float t = ( -b - (float) Math.Sqrt( disc ) ) / ( 2 * a );
				float y = from.Y + direction.Y * t;
				if ( t >= 0 && y >= Position.Y && y <= Position.Y + Height ) best = t;
			}
			foreach ( float capY in new float[] { Position.Y, Position.Y + Height } )
			{
				if ( direction.Y == 0 ) break;
				float t = ( capY - from.Y ) / direction.Y;
				TVector3 p = from + direction * t;
				float dx = p.X - Position.X, dz = p.Z - Position.Z;
				if ( t >= 0 && dx * dx + dz * dz <= Radius * Radius && ( best < 0 || t < best ) ) best = t;
			}
			return best;
		}
	}

	public class CCollisionDetector
	{
		public bool RayIntersectsAnything( TVector3 from, TVector3 direction, float maxDistance )
		{
			ICollisionData collision;
			return API.Simulator.CastRay( from, direction, maxDistance, out collision );
		}
	}
}

namespace Engine.Physics.API
{
	public static class Simulator
	{
		private static List<CCapsule> mCapsules = new List<CCapsule>();
		private static HashSet<int> mDisabled = new HashSet<int>();
		private static TVector3 mSceneryMin, mSceneryMax;

		public static CCollisionDetector CollisionDetector { get; private set; }

		static Simulator()
		{
			CollisionDetector = new CCollisionDetector();
		}

		public static void Reset()
		{
			mCapsules.Clear();
			mDisabled.Clear();
			mSceneryMin = mSceneryMax = new TVector3();
		}

		public static void SetScenery( TVector3 min, TVector3 max )
		{
			mSceneryMin = min;
			mSceneryMax = max;
		}

		public static void AddCapsule( CCapsule capsule ) { mCapsules.Add( capsule ); }

		public static void RemoveCapsule( CCapsule capsule ) { mCapsules.Remove( capsule ); }

		private static int Key( int filterA, int filterB )
		{
			return Math.Min( filterA, filterB ) * 16 + Math.Max( filterA, filterB );
		}

		public static void EnableCollisions( int filterA, int filterB, bool enable )
		{
			if ( enable ) mDisabled.Remove( Key( filterA, filterB ) ); else mDisabled.Add( Key( filterA, filterB ) );
		}

		public static bool CollisionsEnabled( int filterA, int filterB )
		{
			return !mDisabled.Contains( Key( filterA, filterB ) );
		}

		/// <summary>
		/// A bullet ray: the nearest capsule that collides with bullets (not one that holds the ray's
		/// start), else the arena's box where the ray leaves it, within maxDistance.
		/// </summary>
		public static bool CastRay( TVector3 from, TVector3 direction, float maxDistance, out ICollisionData collision )
		{
			CCollisionData hit = null;
			float best = maxDistance;
			direction.Normalize();
			foreach ( CCapsule capsule in mCapsules )
			{
				if ( !capsule.Enabled || capsule.Contains( from ) ||
					!CollisionsEnabled( (int) capsule.Filter, (int) CPhysicsManager.ECollisionFilterId.Bullet ) ) continue;
				float t = capsule.Intersect( from, direction );
				if ( t >= 0 && t <= best )
				{
					best = t;
					hit = new CCollisionData { IsCharacterController = true, BodyId = capsule.BodyId, ContactPoint = from + direction * t };
				}
			}
			if ( hit == null )
			{
				float t = SceneryExit( from, direction );
				if ( t >= 0 && t <= maxDistance ) hit = new CCollisionData { ContactPoint = from + direction * t };
			}
			collision = hit;
			return hit != null;
		}

		private static float SceneryExit( TVector3 from, TVector3 direction )
		{
			float exit = float.MaxValue;
			float[] o = { from.X, from.Y, from.Z }, d = { direction.X, direction.Y, direction.Z };
			float[] min = { mSceneryMin.X, mSceneryMin.Y, mSceneryMin.Z }, max = { mSceneryMax.X, mSceneryMax.Y, mSceneryMax.Z };
			for ( int i = 0; i < 3; ++i )
			{
				if ( d[i] > 0 ) exit = Math.Min( exit, ( max[i] - o[i] ) / d[i] );
				else if ( d[i] < 0 ) exit = Math.Min( exit, ( min[i] - o[i] ) / d[i] );
			}
			return exit == float.MaxValue ? -1 : Math.Max( 0, exit );
		}
	}
}
