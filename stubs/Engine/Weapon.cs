// Stand-in for the game's engine, which is not available: weapons with ready, firing and reloading
// states, clips, and bullets traced as rays through the simulator.
using Engine.Logic;
using Engine.Logic.API;
using Engine.Physics;

namespace Engine.Games.Action
{
	public interface IWeapon
	{
		float Weight { get; }
		string Icon { get; }
		int CurrentClipAmmo { get; }
		int RemainingClipsAmmo { get; }
		bool IsFiring { get; }
		bool IsReady { get; }
		float Reach { get; }
		bool IsAimingAtEntity( float reach );
	}

	public class CWeapon : IWeapon
	{
		private const int ReadyState = 0, FiringState = 1, ReloadingState = 2;
		private static readonly TTime mReloadTime = TTime.FromMilliseconds( 1500 );

		private CWeaponParams mParams;
		private CStateMachine mStateMachine = new CStateMachine();
		private bool mTriggerPulled;
		private float mShotTime;

		public int EntityId { get; private set; }
		public bool AngleAnimationEnabled { get; set; }
		public int CurrentClipAmmo { get; private set; }
		public int RemainingClipsAmmo { get; private set; }
		public float Weight { get { return mParams.Weight; } }
		public string Icon { get { return mParams.Icon; } }
		public float Reach { get { return mParams.Reach; } }
		public bool IsFiring { get { return mStateMachine.CurrentStateId == FiringState; } }
		public bool IsReady { get { return mStateMachine.CurrentStateId == ReadyState; } }
		public CCharacterParams.EOwner OwnerType { get { return Owner.CharacterTemplate.Owner; } }
		public int OwnerEntityId { get { return Owner.EntityId; } }
		internal CCharacter Owner;
		internal TMatrix World = TMatrix.Identity;
		internal bool AutoReload = true;

		public CWeapon( int entityId, CWeaponParams param )
		{
			EntityId = entityId;
			Logic.API.World.Set( entityId, this );
			mParams = param;
			mStateMachine.AddState( new TState( ReadyState, null, OnLoopReadyState, null ) );
			mStateMachine.AddState( new TState( FiringState, OnEnterFiringState, OnLoopFiringState, OnLeaveFiringState ) );
			mStateMachine.AddState( new TState( ReloadingState, OnEnterReloadingState, OnLoopReloadingState, null ) );
			Reset();
		}

		/// <summary>
		/// Holds or releases the trigger: the stand-in's own call, made by the right trigger for the
		/// local player (or by a test for any character).
		/// </summary>
		public void PullTrigger( bool pulled ) { mTriggerPulled = pulled; }

		internal void Reset()
		{
			CurrentClipAmmo = mParams.ClipSize;
			RemainingClipsAmmo = mParams.Clips;
			mTriggerPulled = false;
			mStateMachine.Begin( ReadyState );
		}

		internal void AddClips( int clips ) { RemainingClipsAmmo += clips; }

		internal void Reload()
		{
			if ( !IsFiring && CurrentClipAmmo < mParams.ClipSize && RemainingClipsAmmo > 0 ) mStateMachine.ChangeState( ReloadingState );
		}

		public virtual void Release() { Logic.API.World.Unregister( EntityId ); }

		public virtual void Update( TTime elapsed ) { mStateMachine.Update( elapsed ); }

		private int OnLoopReadyState( TTime elapsed )
		{
			if ( !mTriggerPulled ) return ReadyState;
			if ( CurrentClipAmmo > 0 ) return FiringState;
			return AutoReload && RemainingClipsAmmo > 0 ? ReloadingState : ReadyState;
		}

		protected virtual void OnEnterFiringState()
		{
			mShotTime = 0;
			ShootBullet();
		}

		/// <summary>
		/// Shoots at the fire rate while the trigger is held (once a pull for a single-shot weapon).
		/// </summary>
		protected virtual int OnLoopFiringState( TTime elapsed )
		{
			if ( !mTriggerPulled ) return ReadyState;
			if ( mParams.SingleShot ) return FiringState;
			if ( CurrentClipAmmo == 0 ) return AutoReload && RemainingClipsAmmo > 0 ? ReloadingState : ReadyState;
			mShotTime += elapsed.FloatSeconds;
			if ( mShotTime >= 1.0f / mParams.FireRate )
			{
				mShotTime -= 1.0f / mParams.FireRate;
				ShootBullet();
			}
			return FiringState;
		}

		protected virtual void OnLeaveFiringState() { }

		private void OnEnterReloadingState() { Owner.OnWeaponReloading(); }

		private int OnLoopReloadingState( TTime elapsed )
		{
			if ( !( mStateMachine.CurrentStateLoopTime >= mReloadTime ) ) return ReloadingState;
			CurrentClipAmmo = mParams.ClipSize;
			RemainingClipsAmmo--;
			return ReadyState;
		}

		protected virtual void BeforeShootBullet() { }
		protected virtual void AfterShootBullet() { }
		protected virtual void OnSceneryBulletImpact( TVector3 contactPoint ) { }

		/// <summary>
		/// One bullet: a character in its way gets the impact, else the scenery.
		/// </summary>
		private void ShootBullet()
		{
			if ( CurrentClipAmmo == 0 ) return;
			CurrentClipAmmo--;
			ICollisionData collision;
			BeforeShootBullet();
			Physics.API.Simulator.CastRay( World.Translation, World.Forward, Reach, out collision );
			AfterShootBullet();
			if ( collision == null ) return;
			CCharacter target = collision.IsCharacterController ? Logic.API.World.GetEntityAs<CCharacter>( collision.BodyId ) : null;
			if ( target != null ) target.OnBulletImpact( collision.ContactPoint, mParams.Damage, OwnerEntityId, Owner.OnlineId );
			else OnSceneryBulletImpact( collision.ContactPoint );
		}

		/// <summary>
		/// The point where the aim ray meets a character or the scenery, else the end of its reach.
		/// </summary>
		public TVector3 DetectBulletImpact( ref ICollisionData collision )
		{
			Physics.API.Simulator.CastRay( World.Translation, World.Forward, Reach, out collision );
			return collision != null ? collision.ContactPoint : World.Translation + World.Forward * Reach;
		}

		public bool IsAimingAtEntity( float reach )
		{
			ICollisionData collision;
			return Physics.API.Simulator.CastRay( World.Translation, World.Forward, reach, out collision ) && collision.IsCharacterController;
		}

		internal string Describe()
		{
			string state = IsFiring ? "Firing" : IsReady ? "Ready" : "Reloading";
			return mParams.Name + " " + CurrentClipAmmo + "/" + RemainingClipsAmmo + " " + state;
		}
	}
}
