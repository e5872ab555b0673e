/*
 * Player camera group that drives a first-person shooter camera. Each member fetches that camera
 * and does nothing, or returns a default, when it is missing or disabled. Position is stored with
 * the camera offset added, and Update places the camera there plus a small vertical bob whose rate
 * follows Speed. The class also offers look controls, frustum visibility tests that can be blocked
 * by a ray test from the camera position, and a fall effect that lowers and rolls the camera.
 */
using Engine;
using Engine.Games;
using Engine.Graphics;
using Engine.Logic.API;
using Engine.Physics.API;

namespace TaskForce2
{
    public class CPlayerCamera : CCameraGroup
    {
        /// <summary>
        /// Updated only through the setter while the camera is enabled, and already includes the
        /// camera offset.
        /// </summary>
        private TVector3 mPosition;
        /// <summary>
        /// Last known look direction, starting at +Z; returned as is while the camera is disabled.
        /// </summary>
        private TVector3 mLookAtVector;

        /// <summary>
        /// Bob amplitude, 0.0015 above and below the base height.
        /// </summary>
        private float mBounceHeight;
        /// <summary>
        /// Bob phase accumulator, advanced by Speed in GetHeightOffset and reset to 0 on Activate.
        /// </summary>
        private float mSineDistance;

        /// <summary>
        /// Set from outside; larger values make the bob cycle faster, and 0 freezes it.
        /// </summary>
        public float Speed { get; set; }

        public CPlayerCamera(int entityId, int localPlayerIndex)
            : base(entityId, localPlayerIndex, false)
        {
            ListenerIndex = localPlayerIndex;

            mBounceHeight = 0.0015f;
            mSineDistance = 0;
            mLookAtVector = new TVector3(0, 0, 1);
        }

        public override void Release()
        {
            base.Release();
        }

        public override void Activate(int index)
        {
            base.Activate(index);

            // Restarting the phase makes the bob begin at zero offset after each activation.
            mSineDistance = 0;

            IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera();

            if (camera != null)
            {
                camera.ResetRotation();
                camera.ListenerIndex = ListenerIndex;
                camera.Position = Position;
            }
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);

            IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera();

            if (camera != null && camera.Enabled)
            {
                camera.Position = Position + GetHeightOffset(elapsed);
            }
        }

        public override void ChangeCamera()
        {
            base.ChangeCamera();

            // A zero elapsed time moves the camera to Position at once without advancing the bob
            // phase.
            Update(new TTime());
        }

        public bool IsFirstPerson
        {
            get
            {
                IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera();

                return camera != null && camera.Enabled;
            }
        }

        public TVector3 Position
        {
            get { return mPosition; }

            set
            {
                IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera();

                // While the camera is missing or disabled the assignment is ignored and the old
                // position remains.
                if (camera != null && camera.Enabled)
                {
                    mPosition = value + camera.Offset;
                }
            }
        }

        public TVector3 LookAtVector
        {
            get
            {
                IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera();

                if (camera != null && camera.Enabled)
                {
                    mLookAtVector = camera.Rotation.LookAtVector;
                }

                return mLookAtVector;
            }

            set
            {
                IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera();

                if (camera != null && camera.Enabled)
                {
                    // Only the horizontal angle of the given vector is applied; its vertical part
                    // is ignored.
                    camera.LookHorizontal(value.AngleXZ, false);
                }
            }
        }

        public TVector3 RightVector
        {
            get
            {
                IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera();

                if (camera == null || !camera.Enabled)
                {
                    // Falls back to +X when there is no enabled camera.
                    return new TVector3(1, 0, 0);
                }

                return camera.RightVector;
            }
        }

        public void LookHorizontal(TAngle increment)
        {
            IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera();

            if (camera != null && camera.Enabled)
            {
                camera.LookHorizontal(increment, true);
            }
        }

        public void LookVertical(TAngle increment)
        {
            IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera();

            if (camera != null && camera.Enabled)
            {
                camera.LookVertical(increment, true, true);
            }
        }

        private TVector3 GetHeightOffset(TTime elapsed)
        {
            TVector3 result = new TVector3();

            // The phase grows by Speed × 0.75 per second, and the wave repeats every 2 phase
            // units, e.g. Speed 4 over 0.5 s adds 1.5, and phase 1.5 gives 0.0015 × sin(1.5π) =
            // -0.0015.
            mSineDistance += Speed * 0.75f * elapsed.FloatSeconds;
            // The expression parses as (mSineDistance % 2) × π, which keeps the sine argument
            // within one period for a positive phase.
            result.Y = mBounceHeight * CMath.Sin(mSineDistance % 2 * CMath.Pi);

            return result;
        }

        public bool SphereInFrustum(TVector3 center, float radius, bool checkRayCollision)
        {
            bool isVisible = false;
            IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera();

            if (camera != null && camera.Enabled)
            {
                isVisible = camera.SphereInFrustum(center, radius);

                if (isVisible && checkRayCollision)
                {
                    // With checkRayCollision the sphere also counts as hidden when anything lies
                    // between the camera position and its center.
                    isVisible = !RayCollision(center);
                }
            }

            return isVisible;
        }

        public bool CapsuleInFrustum(TVector3 position, float height, float radius, bool checkRayCollision)
        {
            bool isVisible = false;
            IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera();

            if (camera != null && camera.Enabled)
            {
                isVisible = camera.CapsuleInFrustum(position, height, radius);

                if (isVisible && checkRayCollision)
                {
                    // The occlusion ray aims at the capsule's mid height rather than its base.
                    TVector3 target = position + new TVector3(0, height * 0.5f, 0);
                    isVisible = !RayCollision(target);
                }
            }

            return isVisible;
        }

        private bool RayCollision(TVector3 target)
        {
            TVector3 from = Position;
            TVector3 direction = target - from;
            // The length is taken before normalizing, so the ray stops at the target instead of
            // going past it.
            float maxDistance = direction.Length;

            direction.Normalize();

            return Simulator.CollisionDetector.RayIntersectsAnything(from, direction, maxDistance);
        }

        public void Fall(float factor)
        {
            IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera();

            if (camera != null && camera.Enabled)
            {
                TVector3 lowerPosition = camera.Position;
                // Lowers the camera by 0.9 × factor and rolls it by 55 × factor, e.g. factor 0.5
                // gives 0.45 down and a roll of TAngle(27.5); the drop is applied to the camera's
                // current position, which Update overwrites on its next call.
                lowerPosition.Y -= factor * 0.9f;
                camera.Position = lowerPosition;

                camera.Roll(new TAngle(55 * factor), false);
            }
        }

        public void ResetRoll()
        {
            IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera();

            if (camera != null && camera.Enabled)
            {
                // A default TAngle sets the roll back to zero.
                camera.Roll(new TAngle(), false);
            }
        }
    }
}
