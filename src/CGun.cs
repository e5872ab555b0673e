/*
 * Gun weapon that adds aim detection for player-owned guns, a smoke puff at scenery hits and
 * collision filter toggling around bullet creation. Each Update runs the base update, then while a
 * player's gun is firing or ready it casts the aim ray on every third call to refresh
 * BulletImpactPoint and IsAimingAtEnemy; otherwise IsAimingAtEnemy is cleared. The smoke emitter
 * is reused for every scenery hit and fades at 2 units per second. BeforeShootBullet and
 * AfterShootBullet must bracket bullet creation, turning the owner's collision filter against
 * bullets off and back on.
 */
using Microsoft.Xna.Framework;
using Engine;
using Engine.Audio;
using Engine.Games;
using Engine.Games.Action;
using Engine.Graphics;
using Engine.Graphics.API;
using Engine.Logic.API;
using Engine.Physics;
using Engine.Physics.API;

namespace TaskForce2
{
    public class CGun : CWeapon
    {
        /// <summary>
        /// Updated only on the ray-casting calls of DrawLaserGuide, so it can be up to two updates
        /// old.
        /// </summary>
        public TVector3 BulletImpactPoint { get; private set; }

        /// <summary>
        /// Holds its last value between ray casts and is cleared whenever the gun is not a player's
        /// or is neither firing nor ready.
        /// </summary>
        public bool IsAimingAtEnemy { get; private set; }

        private bool mSingleShot;

        /// <summary>
        /// Stays null when the weapon has no custom properties; one emitter serves all scenery
        /// hits, so a new hit moves it.
        /// </summary>
        private IParticleEmitter mSmoke;

        /// <summary>
        /// Counts DrawLaserGuide calls; a ray is cast only when it is a multiple of 3 (calls 0, 3,
        /// 6, …).
        /// </summary>
        private int mRaySkipCounter;

        public CGun(int entityId, CWeaponParams param)
            : base(entityId, param)
        {
            AngleAnimationEnabled = false;
            IsAimingAtEnemy = false;
            mRaySkipCounter = 0;

            CPropertyParser properties = param.GetCustomProperties();

            if (properties != null)
            {
                string smokeParticleSystemName = properties.GetStringProperty("SmokeParticleSystem");
                mSmoke = SceneManager.CreateParticleEmitter(smokeParticleSystemName, new TVector3());

                // AngleAnimationEnabled stays false unless the custom property FirstPerson enables
                // it.
                AngleAnimationEnabled = properties.GetBoolProperty("FirstPerson");
            }

            mSingleShot = param.SingleShot;
        }

        public override void Release()
        {
            if (mSmoke != null)
            {
                // Zeroing the rate before dropping the reference stops emission, since Update no
                // longer reaches this emitter.
                mSmoke.Rate = 0;
                mSmoke = null;
            }

            base.Release();
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);

            bool firing = IsFiring;

            // Aim tracing runs only for player-owned guns, and only while firing or ready.
            if (OwnerType == CCharacterParams.EOwner.Player && (firing || IsReady))
            {
                DrawLaserGuide(firing);
            }
            else
            {
                IsAimingAtEnemy = false;
            }

            // Stop smoke
            if (mSmoke != null && mSmoke.Rate > 0)
            {
                float rateDecrement = 2 * elapsed.FloatSeconds;

                // Falls by 2 per second, e.g. from 1 to 0 in 0.5 s.
                mSmoke.Rate = CMath.Clamp(mSmoke.Rate - rateDecrement, 0, 1);
            }
        }

        protected override void OnEnterFiringState()
        {
            base.OnEnterFiringState();
        }

        protected override int OnLoopFiringState(TTime elapsed)
        {
            return base.OnLoopFiringState(elapsed);
        }

        protected override void OnLeaveFiringState()
        {
            base.OnLeaveFiringState();
        }

        protected override void BeforeShootBullet()
        {
            // These instructions avoid picking when tracing the ray that creates the bullet.

            if (OwnerType == CCharacterParams.EOwner.Player)
            {
                // This must stay paired with AfterShootBullet, or bullets stay unable to hit the
                // shooter's own filter.
                Simulator.EnableCollisions((int)CPhysicsManager.ECollisionFilterId.Player, (int)CPhysicsManager.ECollisionFilterId.Bullet, false);
            }
            else if (OwnerType == CCharacterParams.EOwner.Npc)
            {
                // NPC-owned guns disable the NPC filter the same way; any other owner type changes
                // nothing.
                Simulator.EnableCollisions((int)CPhysicsManager.ECollisionFilterId.Npc, (int)CPhysicsManager.ECollisionFilterId.Bullet, false);
            }
        }

        protected override void AfterShootBullet()
        {
            // These instructions avoid picking when tracing the ray that creates the bullet.

            if (OwnerType == CCharacterParams.EOwner.Player)
            {
                // Restores the pairing disabled in BeforeShootBullet for the same owner type.
                Simulator.EnableCollisions((int)CPhysicsManager.ECollisionFilterId.Player, (int)CPhysicsManager.ECollisionFilterId.Bullet, true);
            }
            else if (OwnerType == CCharacterParams.EOwner.Npc)
            {
                Simulator.EnableCollisions((int)CPhysicsManager.ECollisionFilterId.Npc, (int)CPhysicsManager.ECollisionFilterId.Bullet, true);
            }
        }

        protected override void OnSceneryBulletImpact(TVector3 contactPoint)
        {
            if (mSmoke != null)
            {
                mSmoke.Position = contactPoint;
                // Moves the shared emitter to the hit and restarts it at full rate; Update then
                // fades it.
                mSmoke.Rate = 1;
            }
        }

        private void DrawLaserGuide(bool firing)
        {
            ICollisionData collision = null;

            // This is a bit of an optimization, since most cases this only produces a visual clue.

            if (mRaySkipCounter % 3 == 0)
            {
                // Reset before each cast, so a ray that hits scenery or nothing leaves it false.
                IsAimingAtEnemy = false;
                BulletImpactPoint = DetectBulletImpact(ref collision);

                if (collision != null && collision.IsCharacterController)
                {
                    // The collision body id is used as an entity id to find the character that was
                    // hit.
                    CCharacter target = World.GetEntityAs<CCharacter>(collision.BodyId);
                    CGameCharacter owner = World.GetEntityAs<CGameCharacter>(OwnerEntityId);

                    // Counts as a teammate only when both target and owner resolve, team play is
                    // on and the teams match; an unresolved target counts as an enemy.
                    bool isTeamMate =
                        target != null &&
                        owner != null &&
                        owner.TeamPlay &&
                        target.Team == owner.Team;

                    IsAimingAtEnemy = !isTeamMate;
                }
            }

            mRaySkipCounter++;
        }
    }
}
