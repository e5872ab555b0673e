// Stand-in for the game's engine, which is not available: the character base with its states,
// weapons, damage, capsule, animations, sounds, emitters and online messages, driven each frame by
// the level; a local character fires with the right trigger, reloads with X, changes weapon with Y
// and changes camera with Back.
using System.Collections.Generic;
using System.Linq;
using Engine.Animation;
using Engine.Audio;
using Engine.Graphics;
using Engine.Gui;
using Engine.Input;
using Engine.Logic;
using Engine.Logic.API;
using Engine.Online;
using Engine.Physics;

namespace Engine.Games.Action
{
	public class CCharacterParams
	{
		public enum EOwner { Player, Npc }

		public string Name { get; internal set; }
		public int GameModeId { get; internal set; }
		public int StageId { get; internal set; }
		public CPropertyParser CustomLevelProperties { get; internal set; }
		public CCharacterTemplate Template { get; internal set; }
		public int LocalIndex { get; internal set; }
		public int LevelDifficulty { get; internal set; }
		public TMatrix WorldMatrix { get; internal set; }
		public bool PublishScores { get; internal set; }
		internal bool Local;
		internal IPlayer Player;
		internal CCharacterManager Manager;
	}

	public class CCharacter
	{
		protected enum ESubEntityId { Camera }

		protected const int WaitingState = 0, PlayingState = 1, FinishedState = 2;
		private const float mAnimationLength = 1.0f;

		private CCapsule mCapsule = new CCapsule { Radius = 0.4f };
		private TVector3 mForward = new TVector3( 0, 0, -1 );
		private List<CWeapon> mWeapons = new List<CWeapon>();
		private int mActiveWeapon;
		private bool mWeaponHidden;
		private List<CCameraGroup> mSubEntities = new List<CCameraGroup>();
		private Dictionary<int, IParticleEmitter> mEmitters = new Dictionary<int, IParticleEmitter>();
		private Dictionary<int, CSource> mSources = new Dictionary<int, CSource>();
		private Dictionary<int, AnimationEventHandler[]> mAnimationHandlers = new Dictionary<int, AnimationEventHandler[]>();
		private bool mVisible;
		private int mUpper = -1, mLower = -1;
		private float mUpperTime, mLowerTime;
		private string mNotification;
		private TTime mNotificationTime;

		public int EntityId { get; private set; }
		public CStateMachine StateMachine { get; private set; }
		public CStateMachine SubStateMachine { get; private set; }
		public CCharacterParams CharacterParams { get; private set; }
		public CCharacterTemplate CharacterTemplate { get; private set; }
		public string Name { get; private set; }
		public int Team { get; private set; }
		public EControllerId ControllerId { get; private set; }
		public byte OnlineId { get; private set; }
		public bool IsLocal { get; private set; }
		public bool IsRemote { get; private set; }
		public TVector3 LinearVelocity { get; set; }
		/// <summary>
		/// Showing the character puts its body back into the simulation.
		/// </summary>
		public bool Visible
		{
			get { return mVisible; }
			set { mVisible = value; mCapsule.Enabled |= value; }
		}

		public bool DefaultAnimationEnabled { get; set; }
		public int Damage { get; private set; }
		public int MaxDamage { get; private set; }
		public TTime ElapsedTime { get; private set; }
		public CLayer Display { get; private set; }

		public CCharacter( CCharacterParams param )
		{
			EntityId = World.NewId();
			World.Set( EntityId, this );
			CharacterParams = param;
			CharacterTemplate = param.Template;
			Name = param.Name;
			Team = param.Template.Team;
			MaxDamage = param.Template.MaxDamage;
			IsLocal = param.Local;
			IsRemote = param.Player != null && !param.Player.IsLocal;
			OnlineId = param.Player != null ? param.Player.Id : (byte) 0;
			ControllerId = EControllerId.ControllerId1;
			Visible = true;
			mCapsule.BodyId = EntityId;
			mCapsule.Height = param.Template.CapsuleHeight;
			mCapsule.Filter = IsLocal ? CPhysicsManager.ECollisionFilterId.Player : CPhysicsManager.ECollisionFilterId.Npc;
			Physics.API.Simulator.AddCapsule( mCapsule );
			Position = param.WorldMatrix.Translation;
			ForwardVector = param.WorldMatrix.Forward;
			foreach ( string name in param.Template.Weapons )
			{
				CWeaponParams weaponParams = CDatabase.Singleton.GetWeaponParams( name );
				CWeapon weapon = (CWeapon) CReflectionHelper.CreateInstance( weaponParams.ClassName, World.NewId(), weaponParams );
				weapon.Owner = this;
				mWeapons.Add( weapon );
			}
			StateMachine = new CStateMachine();
			StateMachine.AddState( new TState( WaitingState, OnEnterWaitingState, OnLoopWaitingState, OnLeaveWaitingState ) );
			StateMachine.AddState( new TState( PlayingState, OnEnterPlayingState, OnLoopPlayingState, OnLeavePlayingState ) );
			StateMachine.AddState( new TState( FinishedState, OnEnterFinishedState, OnLoopFinishedState, null ) );
			StateMachine.Begin( WaitingState );
			SubStateMachine = new CStateMachine();
		}

		#region Transform, capsule, visibility

		public TVector3 Position
		{
			get { return mCapsule.Position; }
			set { mCapsule.Position = value; }
		}

		public TVector3 ForwardVector
		{
			get { return mForward; }
			set { mForward = value; }
		}

		public TAngle Orientation { get { return mForward.AngleXZ; } }

		public void SnapOrientation() { }

		public void ResetLinearVelocity() { LinearVelocity = new TVector3(); }

		public float CapsuleHeight { get { return mCapsule.Height; } }

		public bool CapsuleEnabled { set { mCapsule.Enabled = value; } }

		public int GetBoneIndex( string boneName ) { return 0; }

		/// <summary>
		/// Every bone stands at chest height in front of the character.
		/// </summary>
		public bool GetBoneTransform( int boneIndex, ref TMatrix transform )
		{
			transform = TMatrix.CreateWorld( Position + new TVector3( 0, 1.33f, 0 ), ForwardVector );
			return true;
		}

		public void AddSubEntity( CCameraGroup entity ) { mSubEntities.Add( entity ); }

		#endregion

		#region States

		public bool IsPlaying { get { return StateMachine.CurrentStateId == PlayingState; } }
		public bool IsFinished { get { return StateMachine.CurrentStateId == FinishedState; } }

		protected internal virtual void OnEnterWaitingState() { }
		protected internal virtual int OnLoopWaitingState( TTime elapsed ) { return WaitingState; }
		protected internal virtual void OnLeaveWaitingState() { }
		protected internal virtual void OnEnterPlayingState() { }
		protected internal virtual int OnLoopPlayingState( TTime elapsed ) { return PlayingState; }
		protected internal virtual void OnLeavePlayingState() { }
		protected internal virtual void OnEnterFinishedState() { }
		protected internal virtual int OnLoopFinishedState( TTime elapsed ) { return FinishedState; }

		protected internal virtual void Restart() { }
		protected internal virtual void InitCameras() { }

		protected internal virtual void EnableDisplay( bool enable )
		{
			string layer = CharacterTemplate.DisplayLayer;
			if ( string.IsNullOrEmpty( layer ) ) return;
			if ( enable ) Gui.API.LayerManager.OpenLayer( layer ); else Gui.API.LayerManager.CloseLayer( layer );
			Display = enable ? Gui.API.LayerManager.GetLayer( layer ) : null;
		}

		protected internal virtual void OnPause( bool pause ) { }
		protected internal virtual void ApplyProfileSettings() { }
		protected internal virtual void OnTrigger( CTrigger trigger ) { }
		protected internal virtual void OnAttachWeapons() { }
		protected internal virtual void OnBulletImpact( TVector3 contactPoint, int damagePoints, int shooterEntityId, byte shooterOnlineId ) { }
		protected internal virtual bool ObjectiveAchieved { get { return false; } }
		protected internal virtual CLevelResults.TEntry GetLevelResults( bool success ) { return new CLevelResults.TEntry(); }
		protected internal virtual void StoreLevelResultsInProfile( int levelIndex, bool success ) { }
		protected internal virtual void SubmitScores( bool success ) { }
		protected internal virtual void OnIncreasedDamage( int points ) { }

		public virtual void Spawn( TVector3 position, TVector3 direction ) { }

		public virtual void Release()
		{
			World.Unregister( EntityId );
			Physics.API.Simulator.RemoveCapsule( mCapsule );
			foreach ( CWeapon weapon in mWeapons ) weapon.Release();
			foreach ( CCameraGroup entity in mSubEntities ) entity.Release();
		}

		/// <summary>
		/// One frame: the controller's buttons for a local character, the states, the movement and
		/// pickups, weapons, cameras, animations and sounds.
		/// </summary>
		public virtual void Update( TTime elapsed )
		{
			ElapsedTime = elapsed;
			CWeapon weapon = mWeaponHidden ? null : Weapon;
			if ( IsLocal && IsPlaying )
			{
				IController controller = Input.API.ControllerManager.GetController( ControllerId );
				if ( weapon != null ) weapon.PullTrigger( controller.RightTrigger > 0.5f );
				if ( weapon != null && controller.IsPressed( EButton.X ) ) weapon.Reload();
				if ( controller.IsPressed( EButton.Y ) && mWeapons.Count > 1 && weapon != null )
				{
					weapon.PullTrigger( false );
					mActiveWeapon = ( mActiveWeapon + 1 ) % mWeapons.Count;
					OnWeaponChanged();
				}
				if ( controller.IsPressed( EButton.Back ) ) foreach ( CCameraGroup camera in mSubEntities ) camera.ChangeCamera();
			}
			StateMachine.Update( elapsed );
			foreach ( CCameraGroup entity in mSubEntities ) entity.Update( elapsed );
			SubStateMachine.Update( elapsed );
			if ( IsPlaying || IsFinished )
			{
				// A character controller moves by the velocity it is given for the frame.
				Position = Position + LinearVelocity * elapsed.FloatSeconds;
				ResetLinearVelocity();
				foreach ( CTrigger trigger in CharacterParams.Manager.Arena.Triggers.ToList() )
				{
					if ( trigger.Enabled && trigger.Touches( Position ) ) OnTrigger( trigger );
				}
			}
			OnAttachWeapons();
			if ( !mWeaponHidden && Weapon != null ) Weapon.Update( elapsed );
			foreach ( CSource source in mSources.Values ) source.Update( elapsed );
			UpdateAnimation( elapsed );
			mNotificationTime = TTime.FromMilliseconds( System.Math.Max( 0, mNotificationTime.Milliseconds - elapsed.Milliseconds ) );
		}

		#endregion

		#region Animations

		public string AnimationName
		{
			get
			{
				int id = UpperAnimationIsActive ? mUpper : mLower;
				return id >= 0 && id < CharacterTemplate.Animations.Length ? CharacterTemplate.Animations[id] : "None";
			}
		}

		public void RegisterAnimationEventHandlers( int animationId, AnimationEventHandler eventHandler, AnimationEventHandler endHandler )
		{
			mAnimationHandlers[animationId] = new AnimationEventHandler[] { eventHandler, endHandler };
		}

		/// <summary>
		/// An animation runs for a second. A forced restart plays on the upper body over the lower
		/// body's one. One with handlers fires event 0 as it starts and event 1 as it ends.
		/// </summary>
		public void PlayAnimation( int animId, bool forceRestart )
		{
			if ( forceRestart ) { mUpper = animId; mUpperTime = 0; }
			else if ( animId != mLower ) { mLower = animId; mLowerTime = 0; }
			else return;
			AnimationEventHandler[] handlers;
			if ( mAnimationHandlers.TryGetValue( animId, out handlers ) && handlers[0] != null ) handlers[0]( 0, 2 );
		}

		private void UpdateAnimation( TTime elapsed )
		{
			foreach ( int id in new int[] { mUpper, mLower } )
			{
				float before = id == mUpper ? mUpperTime : mLowerTime;
				AnimationEventHandler[] handlers;
				if ( before < mAnimationLength && before + elapsed.FloatSeconds >= mAnimationLength &&
					mAnimationHandlers.TryGetValue( id, out handlers ) && handlers[1] != null ) handlers[1]( 1, 2 );
			}
			mUpperTime += elapsed.FloatSeconds;
			mLowerTime += elapsed.FloatSeconds;
		}

		public bool UpperAnimationIsActive { get { return mUpper >= 0 && mUpperTime < mAnimationLength; } }
		public float UpperAnimationTimeRelative { get { return mUpperTime / mAnimationLength; } }
		public void StopUpperAnimation() { mUpperTime = mAnimationLength; }

		#endregion

		#region Weapons

		public IWeapon ActiveWeapon { get { return Weapon; } }

		private CWeapon Weapon { get { return mActiveWeapon < mWeapons.Count ? mWeapons[mActiveWeapon] : null; } }

		public void SelectFirstWeapon()
		{
			mActiveWeapon = 0;
			mWeaponHidden = false;
		}

		public void HideWeapon()
		{
			if ( Weapon != null ) Weapon.PullTrigger( false );
			mWeaponHidden = true;
		}

		public void SetWeaponTransform( TMatrix boneTransform, TMatrix world )
		{
			if ( Weapon != null ) Weapon.World = world;
		}

		public bool WeaponAutoReloading { set { foreach ( CWeapon weapon in mWeapons ) weapon.AutoReload = value; } }

		public void AddClipsToAllWeapons( int clips ) { foreach ( CWeapon weapon in mWeapons ) weapon.AddClips( clips ); }

		public void ResetWeapons() { foreach ( CWeapon weapon in mWeapons ) weapon.Reset(); }

		protected internal virtual void OnWeaponChanged() { }
		protected internal virtual void OnWeaponReloading() { }

		#endregion

		#region Damage

		public bool FullDamage { get { return Damage >= MaxDamage; } }

		public void ScaleMaxDamage( float factor ) { MaxDamage = (int) ( MaxDamage * factor ); }

		public void IncreaseDamage( int points, bool notify )
		{
			Damage = System.Math.Min( MaxDamage, Damage + points );
			if ( notify ) OnIncreasedDamage( points );
		}

		public void DecreaseDamage( int points ) { Damage = System.Math.Max( 0, Damage - points ); }

		public void ClearDamage() { Damage = 0; }

		#endregion

		#region Effects and sounds

		public IParticleEmitter AddParticleEmitter( int id, string particleSystem, TVector3 offset )
		{
			return mEmitters[id] = Graphics.API.SceneManager.CreateParticleEmitter( particleSystem, Position + offset );
		}

		public IParticleEmitter GetParticleEmitter( int id )
		{
			IParticleEmitter emitter;
			return mEmitters.TryGetValue( id, out emitter ) ? emitter : null;
		}

		public CSource AddSoundSource( int id, string soundName ) { return mSources[id] = new CSource( soundName ); }

		public CSource GetSoundSource( int id )
		{
			CSource source;
			return mSources.TryGetValue( id, out source ) ? source : null;
		}

		public CTrigger CreateTrigger( string name, TVector3 position )
		{
			return CharacterParams.Manager.Arena.AddTrigger( name, position );
		}

		#endregion

		#region Online

		protected void SendMessageToAllPlayers( object message )
		{
			ISession session = Online.API.SessionManager.Session;
			if ( session != null ) session.SendToAll( message );
		}

		/// <summary>
		/// Sends to this character's own console; for a remote character, the other console.
		/// </summary>
		protected void SendMessageToPlayer( object message )
		{
			ISession session = Online.API.SessionManager.Session;
			if ( session != null && CharacterParams.Player != null ) session.SendTo( CharacterParams.Player, message );
		}

		public void SendPositionMessageToAllPlayers( TTime elapsed ) { SendMessageToAllPlayers( new CPositionMessage { Position = Position, Forward = ForwardVector } ); }
		public void SendClockMessageToAllPlayers( TTime elapsed, TTime levelTime ) { SendMessageToAllPlayers( new CClockMessage { Clock = levelTime } ); }
		public void SendTriggerMessageToAllPlayers( CTrigger trigger ) { SendMessageToAllPlayers( new CTriggerMessage { TriggerIndex = trigger.Index } ); }
		public void SendSpawnMessageToAllPlayers( TVector3 position, TVector3 direction ) { SendMessageToAllPlayers( new CSpawnMessage { Position = position, Direction = direction } ); }

		public void ShowOnlineNotification( string text, TTime duration )
		{
			mNotification = text;
			mNotificationTime = duration;
		}

		public string Notification { get { return mNotificationTime.Milliseconds > 0 ? mNotification : null; } }

		#endregion

		internal string Describe()
		{
			CLevelResults.TEntry entry = GetLevelResults( false );
			string state = IsPlaying ? "Playing" : IsFinished ? "Finished" : "Waiting";
			CWeapon weapon = Weapon;
			return string.Format( "{0}: {1} facing {2:0} {3} damage {4}/{5}{6} {7}{8}{9}{10}", Name, Position,
				Orientation.ToDegrees( true ) + 0f, AnimationName, Damage, MaxDamage, FullDamage ? " down" : "", state,
				entry.Valid ? " score " + entry.mScore : "", Visible ? "" : " hidden",
				weapon == null ? "" : mWeaponHidden ? " weapon hidden" : " weapon " + weapon.Describe() ) +
				string.Concat( mSubEntities.Select( c => "\n    " + c.Describe() ) );
		}
	}

	public class CPositionMessage { public TVector3 Position { get; set; } public TVector3 Forward { get; set; } }
	public class CClockMessage { public TTime Clock { get; set; } }
	public class CTriggerMessage { public int TriggerIndex { get; set; } }
	public class CSpawnMessage { public TVector3 Position { get; set; } public TVector3 Direction { get; set; } }

	public class CTrigger
	{
		private CTriggerParams mParams;

		public int Id { get { return mParams.Id; } }
		public int ItemAmount { get { return mParams.ItemAmount; } }
		public string Name { get { return mParams.Name; } }
		public TVector3 Position { get; private set; }
		public int Index { get; private set; }
		public bool Enabled { get; private set; }

		public CTrigger( CTriggerParams param, TVector3 position, int index )
		{
			mParams = param;
			Position = position;
			Index = index;
			Enabled = true;
		}

		public void Disable() { Enabled = false; }

		/// <summary>
		/// Within a metre on the ground.
		/// </summary>
		internal bool Touches( TVector3 position )
		{
			float dx = position.X - Position.X, dz = position.Z - Position.Z;
			return dx * dx + dz * dz <= 1.0f;
		}
	}
}
