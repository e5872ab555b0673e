/*
 * Game character base that adds online and team flags, level score and time, blood effects, sounds
 * and bullet-hit handling on top of CCharacter. The constructor reads the online mode from game
 * mode id 2 and the session's host flag, and reads team play from the level properties. It also
 * registers the fall animation events, selects the first weapon and builds the blood emitter and
 * sound sources that later methods look up by enum id. While in the playing state, LevelTime
 * follows the state loop time and the blood emitter fades out. Bullet impacts damage the
 * character, switch the sub-state to Dead on full damage and notify the shooter through
 * OnEnemyKilled. Many overrides only forward to the base class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Engine;
using Engine.Audio;
using Engine.Animation;
using Engine.Games;
using Engine.Games.Action;
using Engine.Event;
using Engine.Graphics;
using Engine.Graphics.API;
using Engine.Physics;
using Engine.Physics.API;
using Engine.Animation.API;
using Engine.Logic;
using Engine.Logic.API;
using Engine.Input.API;

namespace TaskForce2
{
    public class CGameCharacter : CCharacter
    {
        /// <summary>
        /// Sub-state ids, cast to int for SubStateMachine; IsDead, IsRespawning and OnBulletImpact
        /// depend on the Dead value.
        /// </summary>
        protected enum ESubState
        {
            Alive,
            Dead,
            Patrol,
            Chase,
            Search,
            UndoChase
        }

        /// <summary>
        /// A bullet contact more than this height above the character's feet counts as a headshot.
        /// </summary>
        protected const float mHeadshotHeight = 1.8f;

        /// <summary>
        /// Resolved once in the constructor from the right-hand bone name; OnAttachWeapons uses it
        /// to read the hand transform.
        /// </summary>
        private int mHandBoneIndex;

        /// <summary>
        /// True only when the game mode id is 2.
        /// </summary>
        protected bool PlayingOnline { get; private set; }

        /// <summary>
        /// Host and client also need a live session, so when online with no session both flags stay
        /// false.
        /// </summary>
        protected bool PlayingOnlineAsHost { get; private set; }

        protected bool PlayingOnlineAsClient { get; private set; }

        /// <summary>
        /// Copied from the state machine's loop time on every playing-state tick, so it holds the
        /// time spent in the playing state.
        /// </summary>
        protected TTime LevelTime { get; private set; }

        /// <summary>
        /// Moves in fixed steps of +100 and -25 with no lower bound, e.g. one increase and five
        /// decreases give 100 - 125 = -25.
        /// </summary>
        public int LevelScore { get; private set; }

        public bool TeamPlay { get; private set; }

        public CGameCharacter(CCharacterParams param)
            : base(param)
        {
            mHandBoneIndex = GetBoneIndex("Bip01_R_Hand");
            TeamPlay = false;

            // The session may be null, for example when not playing online, which the host and
            // client checks below allow for.
            var session = Engine.Online.API.SessionManager.Session;
            PlayingOnline = param.GameModeId == 2;
            PlayingOnlineAsHost = PlayingOnline && session != null && session.IsHost;
            PlayingOnlineAsClient = PlayingOnline && session != null && !session.IsHost;

            LevelTime = new TTime();
            LevelScore = 0;

            CPropertyParser levelProperties = param.CustomLevelProperties;

            // Without custom level properties TeamPlay keeps its false default, and IsSameTeam
            // then treats every character as an enemy.
            if (levelProperties != null)
            {
                TeamPlay = levelProperties.GetBoolProperty("TeamPlay");
            }

            const int EVENT_INDEX_FALL = (int)EAnimationId.Fall;

            // The same handler is passed for both slots; it tells the fall events apart by
            // eventIndex.
            RegisterAnimationEventHandlers(EVENT_INDEX_FALL, new AnimationEventHandler(FallAnimationEventHandler), new AnimationEventHandler(FallAnimationEventHandler));

            SelectFirstWeapon();

            // With no template, or no custom properties on it, no blood emitter is added, and
            // later lookups of it return whatever GetParticleEmitter gives for a missing id, which
            // the callers check for null.
            CPropertyParser templateProperties = param.Template != null ? param.Template.GetCustomProperties() : null;

            if (templateProperties != null)
            {
                string bloodParticleSystemName = templateProperties.GetStringProperty("BloodParticleSystem");
                AddParticleEmitter((int)EParticleEmitterId.Blood, bloodParticleSystemName, new TVector3());
            }

            // Sound sources are keyed by ESoundId cast to int, which is how PlaySound, PlaySound3D
            // and StopSound find them.
            AddSoundSource((int)ESoundId.Foot, "PlayerFootStep");
            AddSoundSource((int)ESoundId.Fall, "Fall");
            AddSoundSource((int)ESoundId.Impact, "PlayerImpact");
        }

        public override void Release()
        {
            base.Release();
        }

        protected override void Restart()
        {
            base.Restart();
        }

        protected override void InitCameras()
        {
            base.InitCameras();
        }

        protected override void EnableDisplay(bool enable)
        {
            base.EnableDisplay(enable);
        }

        public bool IsDead
        {
            get { return SubStateMachine.CurrentStateId == (int)ESubState.Dead; }
        }

        /// <summary>
        /// True only in the Dead sub-state once its loop time passes 5 whole seconds, e.g. false at
        /// 5.9 s (IntSeconds 5) and true at 6 s.
        /// </summary>
        public bool IsRespawning
        {
            get { return SubStateMachine.CurrentStateId == (int)ESubState.Dead ? SubStateMachine.CurrentStateLoopTime.IntSeconds > 5 : false; }
        }

        protected void IncreaseLevelScore()
        {
            LevelScore += 100;
        }

        protected void DecreaseLevelScore()
        {
            LevelScore -= 25;
        }

        /// <summary>
        /// Hook called on the shooter by OnBulletImpact when its bullet brings another character to
        /// full damage; empty here.
        /// </summary>
        public virtual void OnEnemyKilled()
        {
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }

        protected override void OnPause(bool pause)
        {
            base.OnPause(pause);
        }

        protected override void OnEnterWaitingState()
        {
            base.OnEnterWaitingState();
        }

        protected override int OnLoopWaitingState(TTime elapsed)
        {
            return base.OnLoopWaitingState(elapsed);
        }

        protected override void OnLeaveWaitingState()
        {
            base.OnLeaveWaitingState();
        }

        protected override void OnEnterPlayingState()
        {
            base.OnEnterPlayingState();

            // Some child characters will only use this base state (i.e. PlayerStatus), so we need to run like any first person shooter character (no animation).
            DefaultAnimationEnabled = false;
        }

        protected override int OnLoopPlayingState(TTime elapsed)
        {
            int stateId = base.OnLoopPlayingState(elapsed);
            // Taken after the base loop, so it reflects the current state's loop time for this
            // tick.
            LevelTime = StateMachine.CurrentStateLoopTime;

            IParticleEmitter bloodEmitter = GetParticleEmitter((int)EParticleEmitterId.Blood);

            if (bloodEmitter != null && bloodEmitter.Rate > 0)
            {
                // The rate falls by 2 per second, so an emitter set to 1 by EmitBloodParticles
                // stops after 0.5 s, e.g. 1 - 2 × 0.1 = 0.8 after a 0.1 s tick.
                float rateDecrement = 2 * elapsed.FloatSeconds;

                bloodEmitter.Rate = CMath.Clamp(bloodEmitter.Rate - rateDecrement, 0, 1);
            }

            return stateId;
        }

        protected override void OnLeavePlayingState()
        {
            base.OnLeavePlayingState();

            IParticleEmitter bloodEmitter = GetParticleEmitter((int)EParticleEmitterId.Blood);

            if (bloodEmitter != null)
            {
                // Forces emission off so blood does not keep flowing after leaving the playing
                // state, when the fade above no longer runs.
                bloodEmitter.Rate = 0;
            }
        }

        protected override void OnEnterFinishedState()
        {
            base.OnEnterFinishedState();
        }

        protected override int OnLoopFinishedState(TTime elapsed)
        {
            return base.OnLoopFinishedState(elapsed);
        }

        /// <summary>
        /// Plays only a stopped sound that has been stopped for at least stoppedTime, so a playing
        /// sound is never restarted; a zero TTime plays whenever it is stopped.
        /// </summary>
        protected void PlaySound(ESoundId id, TTime stoppedTime)
        {
            CSource sound = GetSoundSource((int)id);

            if (sound != null && sound.IsStopped && sound.StoppedTime >= stoppedTime)
            {
                sound.Play();
            }
        }

        protected void PlaySound3D(ESoundId id, TTime stoppedTime, TVector3 position)
        {
            CSource sound = GetSoundSource((int)id);

            if (sound != null && sound.IsStopped && sound.StoppedTime >= stoppedTime)
            {
                sound.Play3D(position);
            }
        }

        /// <summary>
        /// Stop is called only when the source is playing; a missing source is ignored.
        /// </summary>
        protected void StopSound(ESoundId id)
        {
            CSource sound = GetSoundSource((int)id);

            if (sound != null && !sound.IsStopped)
            {
                sound.Stop();
            }
        }

        /// <summary>
        /// Returns a point 65% of the capsule height above Position, e.g. 1.3 above the feet for a
        /// capsule 2.0 high; the headshot test uses mHeadshotHeight instead.
        /// </summary>
        public TVector3 HeadPosition
        {
            get
            {
                TVector3 position = Position;
                position.Y += CapsuleHeight * 0.65f;
                return position;
            }
        }

        /// <summary>
        /// Fall event 0 plays the fall sound at the current position as soon as that source is
        /// stopped, and event 1 turns off the collision capsule; other indexes do nothing.
        /// </summary>
        protected void FallAnimationEventHandler(int eventIndex, int eventsCount)
        {
            if (eventIndex == 0)
            {
                PlaySound3D(ESoundId.Fall, new TTime(), Position);
            }
            else if (eventIndex == 1)
            {
                CapsuleEnabled = false;
            }
        }

        protected void DropItems()
        {
            // (1,1,0) × 0.5 gives (0.5, 0.5, 0), then Y is replaced, so the ammo trigger spawns at
            // (0.5, 0.7, 0) from the character.
            TVector3 ammoOffset = new TVector3(1, 1, 0) * 0.5f;
            ammoOffset.Y = 0.7f;
            CreateTrigger("Ammo", Position + ammoOffset);

            // Gives (0, 0.75, 0.5), so the health trigger lands beside the ammo rather than on top
            // of it.
            TVector3 healthOffset = new TVector3(0, 0, 1) * 0.5f;
            healthOffset.Y = 0.75f;
            CreateTrigger("Health", Position + healthOffset);
        }

        protected void EmitBloodParticles(TVector3 contactPoint)
        {
            // Only characters that are not local emit blood here.
            if (!IsLocal)
            {
                IParticleEmitter emitter = GetParticleEmitter((int)EParticleEmitterId.Blood);

                if (emitter != null)
                {
                    TVector3 emitterPosition = Position;
                    // The emitter starts at the character's axis raised to the hit height, then
                    // moves 20% toward the hit, e.g. position (0,0,0) and contact (1,1.5,0) give
                    // (0.2,1.5,0).
                    emitterPosition.Y = contactPoint.Y;

                    emitter.Position = emitterPosition.Lerp(contactPoint, 0.2f);
                    // Full rate; OnLoopPlayingState fades it back to zero.
                    emitter.Rate = 1;
                }
            }
        }

        protected void PlayImpactAnimation()
        {
            // no animation is playing or the currently running animation has passed the 'ignore impacts' point

            if (!UpperAnimationIsActive || UpperAnimationTimeRelative > 0.5f)
            {
                PlayAnimation(EAnimationId.Hit, true);
                // The 500 ms stopped-time threshold keeps rapid hits from restarting the impact
                // sound back to back.
                PlaySound(ESoundId.Impact, TTime.FromMilliseconds(500));
            }
        }

        protected override void OnAttachWeapons()
        {
            TMatrix transform = TMatrix.Identity;
            IWeapon activeWeapon = ActiveWeapon;

            // Needs both an active weapon and a readable hand bone; otherwise the weapon transform
            // is left unchanged for this call.
            if (activeWeapon != null && GetBoneTransform(mHandBoneIndex, ref transform))
            {
                const float offsetX = 0f, offsetY = 1.33f, offsetZ = 0f;
                // The weapon's world matrix sits 1.33 above the character's position facing its
                // forward vector, combined with the hand bone transform.
                TMatrix weaponWorld = TMatrix.CreateWorld(Position + new TVector3(offsetX, offsetY, offsetZ), ForwardVector);
                SetWeaponTransform(transform, weaponWorld);
            }
        }

        /// <summary>
        /// Returns false when team play is off or the other entity is missing or not a CCharacter,
        /// so without team play every shooter counts as an enemy.
        /// </summary>
        public bool IsSameTeam(int otherEntityId)
        {
            if (TeamPlay)
            {
                CCharacter other = World.GetEntityAs<CCharacter>(otherEntityId);

                if (other == null)
                {
                    return false;
                }

                return other.Team == Team;
            }
            else
            {
                return false;
            }
        }

        protected override void OnBulletImpact(TVector3 contactPoint, int damagePoints, int shooterEntityId, byte shooterOnlineId)
        {
            // Impacts are ignored on remote characters, on dead ones and when the shooter is a
            // teammate.
            if (!IsRemote && !IsDead && !IsSameTeam(shooterEntityId))
            {
                EmitBloodParticles(contactPoint);

                // Measured from the feet, e.g. Position.Y 0 and contact Y 1.9 is a headshot, while
                // 1.8 exactly is not.
                bool headshot = contactPoint.Y - Position.Y > mHeadshotHeight;

                // A headshot applies MaxDamage, so it fills the damage at once and takes the
                // FullDamage branch below.
                IncreaseDamage(headshot ? MaxDamage : damagePoints, true);

                if (FullDamage)
                {
                    SubStateMachine.ChangeState((int)ESubState.Dead);

                    // The shooter gets the kill.
                    CGameCharacter shooter = World.GetEntityAs<CGameCharacter>(shooterEntityId);
                    if (shooter != null)
                    {
                        shooter.OnEnemyKilled();
                    }
                }
                else
                {
                    PlayImpactAnimation();
                }
            }
        }

        protected void PlayAnimation(EAnimationId animId, bool forceRestart)
        {
            PlayAnimation((int)animId, forceRestart);
        }

        protected float GetAnimationSpeedFromWeapon()
        {
            IWeapon activeWeapon = ActiveWeapon;

            // Speed is the inverse of weapon weight, with weight clamped to at least 0.1 so the
            // result never exceeds 10, e.g. weight 2 gives 0.5; with no weapon it is 1.
            return activeWeapon != null ? 1.0f / CMath.Max(0.1f, activeWeapon.Weight) : 1;
        }
    }
}
