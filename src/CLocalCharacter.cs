/*
 * Drives the player controlled on this machine. Each Playing frame it reads the controller to walk
 * and aim, keeps a player camera sub-entity in step with the body, and refreshes the on-screen
 * display. Profile settings (rumble, aiming sensitivity, inverted Y, aiming assistance,
 * auto-reload) are copied into fields that Walk, Aim and the rumble helpers read. Two sub-states,
 * Alive and Dead, run inside Playing: entering Playing begins Alive, Alive switches to Dead on
 * full damage, and Dead drops the camera until a respawn calls Spawn. Online, it broadcasts
 * position, clock, pickups, spawns and deaths, and incoming damage and death messages adjust
 * damage, score and notifications.
 */
using System.Linq;
using Engine;
using Engine.Input;
using Engine.Input.API;
using Engine.Logic;
using Engine.Logic.API;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Network;
using Engine.Network.API;
using Engine.Audio;
using Engine.Audio.API;
using Engine.Effects;
using Engine.Physics;
using Engine.Physics.API;
using Engine.Collisions;
using Engine.Collisions.API;
using Engine.Models;
using Engine.Models.API;
using Engine.Games;
using Engine.Games.API;
using Engine.Games.Action;
using Engine.Online;
using Engine.Online.API;

namespace TaskForce2
{
	#region --- CLocalCharacter ---

	/// <summary>
	/// 
	/// </summary>
	public class CLocalCharacter : CGameCharacter
	{

		#region --- Attributes ---

		/// <summary>
		/// Hides the base enum, so the camera is the only sub-entity id here, with value 0.
		/// </summary>
		new private enum ESubEntityId : int
		{
			Camera
		}

		/// <summary>
		/// Assigned once in the constructor; later members dereference it without null checks.
		/// </summary>
		private CPlayerCamera mCamera = null;
		/// <summary>
		/// Copied from the profile in ApplyProfileSettings; it gates both firing rumble and impact
		/// rumble.
		/// </summary>
		private bool mRumbleEnabled = false;
		/// <summary>
		/// Per-axis multiplier from GetAimingSensitivity, applied in Aim on top of the template
		/// look speed.
		/// </summary>
		private TVector2 mAimingSensitivity = new TVector2(1.0f, 1.0f);
		/// <summary>
		/// Look-speed multiplier read from the template's AimingFriction property. Aim applies it
		/// only when assistance is on and the weapon is aiming at an entity.
		/// </summary>
		private float mAimingFriction = 1.0f;
		private bool mUseAimingFriction = false;
		private bool mInvertYAxis = false;
		/// <summary>
		/// Set by Walk and cleared at the end of each Playing loop, so its value never carries over
		/// from one frame to the next.
		/// </summary>
		private bool mRunningForward = false;

		#endregion

		#region --- Properties ---

		/// <summary>
		/// Allows running in Walk. It is set to true on construction, on entering Playing and when
		/// unpausing.
		/// </summary>
		public bool Running
		{
			set;
			get;
		}

		#endregion

		#region --- Constructor ---

		/// <summary>
		///  
		/// </summary>
		public CLocalCharacter( CCharacterParams param )
			: base( param )
		{
			this.Running = true;
			this.mAimingSensitivity = new TVector2(1.0f, 1.0f);
			this.mAimingFriction = 1.0f;
			this.mUseAimingFriction = false;
			this.mInvertYAxis = false;
      
			// Without a template or custom properties, aiming friction stays at 1, so enabling
			// assistance leaves look speed unchanged.
			CPropertyParser characterProperties = (param.Template != null) ?
				param.Template.GetCustomProperties() : null;
      
			if( characterProperties != null )
			{
				this.mAimingFriction = characterProperties.GetFloatProperty( "AimingFriction" );
			}

			#region --- Create sub-entities ---

			// add camera
			this.mCamera = new CPlayerCamera( (int) ESubEntityId.Camera, param.LocalIndex );
			this.AddSubEntity( this.mCamera );

			#endregion

			#region --- Initialize player configuration ---

			// Runs after the camera is created and reads the profile through this character's
			// ControllerId.
			this.ApplyProfileSettings(); 

			#endregion

			#region --- Initialize states ---

			// initialize character-specific states
			this.SubStateMachine.AddState( new TState( (int) CGameCharacter.ESubState.Alive,
				this.OnEnterAliveSubState, this.OnLoopAliveSubState, this.OnLeaveAliveSubState ) );

			// Dead's callbacks stop movement, play the death animation and wait for a respawn;
			// OnLoopDeadSubState returns Alive once Spawn has run.
			this.SubStateMachine.AddState( new TState( (int) CGameCharacter.ESubState.Dead,
				this.OnEnterDeadSubState, this.OnLoopDeadSubState, this.OnLeaveDeadSubState ) );

			// easier difficulty gives the player more armor
			if( !this.PlayingOnline )
			{
				// Offline only. Difficulty 0 doubles the max damage and difficulty 1 multiplies it
				// by 1.5, so a max of 100 becomes 200 or 150; any other value keeps the template's
				// max.
				switch( this.CharacterParams.LevelDifficulty )
				{
				case 0: 
					this.ScaleMaxDamage( 2.0f );
					break;

				case 1:
					this.ScaleMaxDamage( 1.5f );
					break;
				}
			}
			#endregion

		}

		public override void Release()
		{
			base.Release();
		}

		#endregion

		#region --- Methods ---

		#region Properties  

		public bool IsAlive
		{
			// True only while the Alive sub-state is current, so it is false before Playing begins
			// the sub-state machine and after the machine ends.
			get { return ( this.SubStateMachine.CurrentStateId == (int) CGameCharacter.ESubState.Alive); }
		}

		#endregion

		#region --- Player profile ---

		private CProfileData GetProfileData()
		{
			return API.ControllerManager.GetProfileData<CProfileData>( this.ControllerId );
		}

		/// <summary>
		/// A profile value of 1 multiplies each axis by the template's LookSensitivityFactor and 2
		/// divides by it; any other value keeps 1. With a factor of 2, setting 1 gives 2 and
		/// setting 2 gives 0.5. A missing profile or template returns (1, 1).
		/// </summary>
		private TVector2 GetAimingSensitivity( CProfileData profileData )
		{
			TVector2 sensitivity = new TVector2( 1.0f, 1.0f );

			if( ( profileData != null ) && ( this.CharacterTemplate != null ) )
			{
				int profileSensitivityX = profileData.AimingSensitivityX;
				switch( profileSensitivityX )
				{
				case 1 :
					sensitivity.X *= this.CharacterTemplate.LookSensitivityFactor.X;

					break;

				case 2 :
					sensitivity.X /= this.CharacterTemplate.LookSensitivityFactor.X;

					break;
				}

				int profileSensitivityY = profileData.AimingSensitivityY;
				switch( profileSensitivityY )
				{
				case 1 :
					sensitivity.Y *= this.CharacterTemplate.LookSensitivityFactor.Y;

					break;

				case 2 :
					sensitivity.Y /= this.CharacterTemplate.LookSensitivityFactor.Y;

					break;
				}
			}

			return sensitivity;
		}

		#endregion

		#region Restart

		/// <summary>
		/// Ending the sub-state machine after the base restart leaves neither Alive nor Dead
		/// current; OnEnterPlayingState begins Alive again.
		/// </summary>
		protected override void Restart()
		{
			base.Restart();

			// exit dead state
			this.SubStateMachine.End();
		}
	
		#endregion

		#region InitCameras

		protected override void InitCameras()
		{
			base.InitCameras();

			// make this camera the one that is currently rendering the scene
			this.mCamera.Activate( 0 );
		
			// overwrite deprecated values
			this.mCamera.Position = this.Position;
			// Aims the view along the forward vector of the character's initial world matrix, the
			// same transform Spawn uses when respawning from Dead.
			this.mCamera.LookAtVector = new TVector3( this.CharacterParams.WorldMatrix.Forward );
			this.mCamera.Speed = 0.0f;
		}

		#endregion

		#region EnableDisplay

		protected override void EnableDisplay( bool enable )
		{
			base.EnableDisplay( enable );

			// Refreshes every HUD element at once. The time shows zero until the Playing loop
			// writes LevelTime.
			CPlayerDisplay display = this.Display as CPlayerDisplay;
			if( display != null )
			{
				display.UpdateWeaponIcon( this.ActiveWeapon );
				display.UpdateAmmoDisplay( this.ActiveWeapon );
				display.UpdateTimeDisplay( new TTime());
				display.UpdateScoreDisplay( this.LevelScore );
				display.UpdateDamageDisplay( this.Damage, this.MaxDamage );
			}
		}

		#endregion
    
		#region --- Update ---
    
		/// <summary>
		/// 
		/// </summary>
		public override void Update( TTime elapsed )
		{
			base.Update( elapsed );

			// The base update runs first, so the position and clock sent online reflect this
			// frame.
			if( this.PlayingOnline )
			{
				this.SendPositionMessageToAllPlayers( elapsed );
				this.SendClockMessageToAllPlayers( elapsed, this.LevelTime );
			}
		}

		#endregion

		#region --- CGameCharacter virtual methods ---
      
		protected override void OnPause( bool pause )
		{
			base.OnPause( pause );

			if( !pause )
			{
				this.Running = true;
			}
		}

		/// <summary>
		/// Without a profile for this controller, the current field values stay: the constructor
		/// defaults, or earlier settings if this is called again.
		/// </summary>
		protected override void ApplyProfileSettings()
		{
			CProfileData profileData = this.GetProfileData();
			if( profileData != null )
			{
				this.mRumbleEnabled = profileData.RumbleEnabled;

				// enable/disable auto-reloading
				this.WeaponAutoReloading = profileData.AutoReloadingEnabled;

				// get aiming sensitivity
				this.mAimingSensitivity = this.GetAimingSensitivity( profileData );

				// inverted view in Y-axis
				this.mInvertYAxis = profileData.YAxisInverted;

				// aiming assistance
				this.mUseAimingFriction = profileData.AimingAssistanceEnabled;
			}
		}

		protected override void OnTrigger( CTrigger trigger )
		{
			base.OnTrigger( trigger );

			// Pickups are ignored unless Alive is current. Id 1 adds ItemAmount clips to every
			// weapon, and id 2 reduces damage by ItemAmount; other ids do nothing here. Each
			// pickup disables the trigger so it fires once. Online, a message lets other players
			// disable their copy through SyncTrigger.
			if( this.IsAlive )
			{
				if( trigger != null )
				{
					switch( trigger.Id )
					{
					case 1 : // recharge ammo
						trigger.Disable();

						API.SoundPlayer.PlaySound( "PickItem" );

						if( this.PlayingOnline )
						{
							this.SendTriggerMessageToAllPlayers( trigger );
						}

						// increase clips of all weapons
						this.AddClipsToAllWeapons( trigger.ItemAmount );

						break;

					case 2 : // recharge status
						trigger.Disable();

						API.SoundPlayer.PlaySound( "PickItem" );

						if( this.PlayingOnline )
						{
							this.SendTriggerMessageToAllPlayers( trigger );
						}

						// Healing refreshes the damage bar right away, because OnIncreasedDamage
						// only covers hits.
						this.DecreaseDamage( trigger.ItemAmount );

						CPlayerDisplay display = this.Display as CPlayerDisplay;
						if( display != null )
						{
							display.UpdateDamageDisplay( this.Damage, this.MaxDamage );
						}

						break;
					}
				}
			}
		}

		#endregion

		#region --- Control camera (perspective) ---

		public void ChangeCamera()
		{
			this.mCamera.ChangeCamera();
		}

		private void ShowCrosshair( bool show )
		{
		}

		#endregion

		#region --- Move ---

		/// <summary>
		/// 
		/// </summary>
		public void Walk( TVector2 direction )
		{
			// movements are not allowed in exit states
			bool showingFinished = this.IsFinished && !this.FullDamage;
			// Input also counts in the Finished state when the player finished without full
			// damage, so a surviving player can still move after the level ends.
			bool playing = this.IsPlaying || showingFinished;

			if( playing )
			{
				// movements are only allowed in first person view
				if( this.mCamera.IsFirstPerson && ( this.CharacterTemplate != null ) && this.IsAlive )
				{
					// select walk speed
					float walkSpeed = this.CharacterTemplate.WalkSpeed;
					float moveSpeed = walkSpeed;

					// walking forward?
					this.mRunningForward = ( this.Running && ( direction.Y > 0.0f ) );
					if( this.mRunningForward )
					{
						// Running applies only to forward input and never slows the player: with
						// walk 3 and run 2, forward speed stays 3. Strafing always uses walk
						// speed, so running only speeds up the forward component.
						moveSpeed = CMath.Max( this.CharacterTemplate.RunSpeed, walkSpeed );
					}

					// 1. get normalized forward direction projected on the XZ plane

					// maintain the same "forward" direction
					TVector3 forward = this.mCamera.LookAtVector;
					forward.Y = 0.0f;
					// Flattening the look vector keeps forward movement on the ground when the
					// camera pitches up or down.
					TVector3 normForward = forward.GetNormalized();

					// 2. forward velocity: z-axis (+Y is forward)
					TVector3 forwardMove = ( normForward * direction.Y * moveSpeed );

					// 3. sideways velocity: x-axis (+X is right-movement)
					TVector3 sidewaysMove = ( this.mCamera.RightVector * direction.X * walkSpeed );

					// 4. final velocity is the combination of velocity in forward/sideways
					TVector3 velocity = forwardMove + sidewaysMove;

					// Speed is measured before the weapon factor, so the running test below
					// compares unscaled speed with walk speed.
					float velocityLen = velocity.Length;

					#region --- Move ---

					// pick animation (running is quicker than walking)
					EAnimationId anim = EAnimationId.Idle;
					if( velocityLen > 0.0f )
					{
						// get speed multiplier
						float factor = this.GetAnimationSpeedFromWeapon();

						// set the velocity
						this.LinearVelocity = ( velocity * factor );

						// Needs both forward running input and a speed above walk speed. With walk
						// 3, run 5 and stick (0, 0.5), the speed is 2.5, so a walk animation plays
						// even though run speed was used.
						bool isRunning = ( this.mRunningForward && ( velocityLen > walkSpeed ) );
						if( isRunning )
						{
							// running
							anim = EAnimationId.Run;
						}
						else
						{
							// get the difference (between forward direction and move direction)
							TAngle angleDiff = TAngle.GetShortestDistance( this.Orientation, velocity.AngleXZ );

							// Otherwise the walk clip is chosen from the angle between the body's
							// facing and the movement heading.
							anim = this.GetWalkAnimation( angleDiff );
						}
					}
					else
					{
						// velocity is zero
						this.ResetLinearVelocity();
					}

					#endregion

					// play the right animation
					this.PlayAnimation( anim, false );
				}
			}
		}

		/// <summary>
		/// Angles within 45 degrees either way keep Walk, 135 or more gives WalkBackwards, and in
		/// between a negative angle gives WalkRight and a positive one WalkLeft. For example, -90
		/// gives WalkRight, 100 gives WalkLeft, and exactly 45 stays Walk.
		/// </summary>
		private EAnimationId GetWalkAnimation( TAngle angleDiff )
		{
			// specify walk orientation 
			EAnimationId anim = EAnimationId.Walk;

			float angleDegrees = angleDiff.ToDegrees( false );

			float angleAbs = CMath.Abs( angleDegrees );
			if( angleAbs >= 135.0f )
			{
				// walking backwards
				anim = EAnimationId.WalkBackwards;
			}
			else
			if( ( angleAbs > 45.0f ) && ( angleAbs < 135.0f ) )
			{
				// walking right or left
				int sign = CMath.Sign( angleDegrees );
				anim = ( sign < 0 ) ? EAnimationId.WalkRight : EAnimationId.WalkLeft;
			}

			return anim;
		}
    
		public void StopWalking()
		{
			// Unlike Walk, this needs the Playing state, so it does not stop a surviving player
			// who is moving in Finished.
			if( this.mCamera.IsFirstPerson && this.IsPlaying && this.IsAlive )
			{
				// stop movement
				this.ResetLinearVelocity();

				// play idle
				this.PlayAnimation( EAnimationId.Idle, false );
			}
		}

		#endregion
    
		#region --- Aim ---

		public void Aim( TVector2 analog )
		{
			// movements are not allowed in exit states
			bool showingFinished = this.IsFinished && !this.FullDamage;
			bool playing = this.IsPlaying || showingFinished;

			// Turning is scaled by the frame's elapsed seconds, so the turn rate does not depend
			// on frame rate.
			if( playing && ( this.CharacterTemplate != null ) )
			{
				// frame speed
				float elapsedTime = this.ElapsedTime.FloatSeconds;

				// get camera rotation speed based on raw device movement
				Microsoft.Xna.Framework.Vector2 rotationSpeed = this.CharacterTemplate.LookSpeed * this.GetAimingFriction();

				#region --- View left/right ---

				// Horizontal rate is stick × look speed × friction × sensitivity. For example,
				// stick 0.5, look speed 2, friction 1 and sensitivity 2 give 2, which is then
				// scaled by elapsed time.
				float horzMove = ( -analog.X * rotationSpeed.X * this.mAimingSensitivity.X );
				this.mCamera.LookHorizontal( new TAngle( horzMove * elapsedTime, TAngle.EUnits.Seconds ) );
 
				#endregion

				#region --- View up/down ---

				// clamping is done in the camera
				float vertMove = ( ( this.mInvertYAxis ? analog.Y : -analog.Y ) * rotationSpeed.Y * this.mAimingSensitivity.Y );
				// The Y stick is negated unless the profile inverts Y, so the inversion setting
				// flips the direction of vertical look.
				this.mCamera.LookVertical( new TAngle( vertMove * elapsedTime, TAngle.EUnits.Seconds ) );
 
				#endregion

				#region --- Keep character firing in same direction ---

				// The body faces the camera's flattened heading; Walk's walk-animation angle is
				// measured against this facing.
				TVector3 forward = this.mCamera.LookAtVector;
				forward.Y = 0.0f;
				this.ForwardVector = forward.GetNormalized();

				#endregion

			}
		}
    
		#endregion

		#region --- CGameCharacter callbacks ---
    
		/// <summary>
		/// Weapons take the camera's position and look direction, pitch included, rather than the
		/// body's, so shots follow the view.
		/// </summary>
		protected override void OnAttachWeapons()
		{
			// position && direction
			TMatrix auxMatrix = TMatrix.CreateWorld( this.mCamera.Position, this.mCamera.LookAtVector );
			this.SetWeaponTransform( auxMatrix, auxMatrix );
		}

		/// <summary>
		/// Returns mAimingFriction only with assistance enabled and the active weapon aiming at an
		/// entity within its reach; otherwise 1 leaves look speed unchanged.
		/// </summary>
		private float GetAimingFriction()
		{
			// the player only receives auto-aiming friction
			// if he/she is pointing at a character

			IWeapon activeWeapon = this.ActiveWeapon;

			bool aimingAtCharacter = ( ( activeWeapon != null ) && activeWeapon.IsAimingAtEntity( activeWeapon.Reach ) );

			bool useFriction = ( this.mUseAimingFriction && aimingAtCharacter );

			return ( useFriction ) ? this.mAimingFriction : 1.0f;
		}

		protected override void OnWeaponChanged()
		{
			base.OnWeaponChanged();

			this.PlayAnimation( EAnimationId.Swap, true );

			// The icon is refreshed here because the Playing loop updates only ammo and crosshair.
			CPlayerDisplay display = this.Display as CPlayerDisplay;
			if( display != null )
			{
				display.UpdateWeaponIcon( this.ActiveWeapon );
				display.UpdateAmmoDisplay( this.ActiveWeapon );
			}
		}
    
		protected override void OnWeaponReloading()
		{
			// play reload animation
			this.PlayAnimation( EAnimationId.Reload, true );
		}

		#endregion

		#region --- State callbacks ---

		protected override void OnEnterPlayingState()
		{
			base.OnEnterPlayingState();

			this.Running = true;
			this.mRunningForward = false;

			// Beginning Alive here is what makes IsAlive true for Walk, Aim, StopWalking and
			// pickups.
			this.SubStateMachine.Begin( (int) CGameCharacter.ESubState.Alive );

			// crosshair
			this.ShowCrosshair( true );
		}

		protected override int OnLoopPlayingState( TTime elapsed )
		{
			int stateId = base.OnLoopPlayingState( elapsed );

			// left stick moves, right stick aims
			IController controller = API.ControllerManager.GetController( this.ControllerId );
			if( controller != null )
			{
				// Walk runs before Aim, so movement uses the camera heading left by the previous
				// frame's aiming.
				this.Walk( controller.LeftStick );
				this.Aim( controller.RightStick );
			}

			// get current velocity
			float velocity = this.LinearVelocity.Length;

			// update camera
			this.mCamera.Position = this.Position;
			// The camera follows the body after movement input and takes its speed from the
			// velocity Walk just set.
			this.mCamera.Speed = velocity;

            
			// update display

			CPlayerDisplay display = this.Display as CPlayerDisplay;
			if( display != null )
			{
				display.UpdateCrosshair( this.ActiveWeapon, this.mCamera.GetCurrentCamera() );
				display.UpdateAmmoDisplay( this.ActiveWeapon );
				// Clients do not draw their own level time; SyncClock writes the time display
				// instead.
				if( !this.PlayingOnlineAsClient )
				{
					display.UpdateTimeDisplay( this.LevelTime );
				}
			}

			// Clears the per-frame flag that Walk set during this loop.
			this.mRunningForward = false;

			if( this.SubStateMachine.CurrentStateId == (int) CGameCharacter.ESubState.Alive )
			{
				// Firing rumble only applies while Alive.
				this.UpdateFiringRumble();
			}

			return stateId;
		}

		protected override void OnLeavePlayingState()
		{
			// The camera speed is zeroed before the base leave, and the sub-state machine is ended
			// last, leaving no sub-state current after Playing.
			this.mCamera.Speed = 0.0f;

			base.OnLeavePlayingState();

			this.SubStateMachine.End();
		}

		protected override void OnEnterFinishedState()
		{
			base.OnEnterFinishedState();

			// Stops motion on entry; Walk can still set velocity afterwards for a player who
			// finished without full damage.
			this.ResetLinearVelocity();

			// stand idle only while still alive
			if( this.IsAlive )
			{
				this.PlayAnimation( EAnimationId.Idle, false );
			}
		}
    
		protected override int OnLoopFinishedState( TTime elapsed )
		{
			int stateId = base.OnLoopFinishedState( elapsed );

			// update falling movement only when alive
			if( !this.FullDamage )
			{
				// get current velocity
				float velocity = this.LinearVelocity.Length;

				// update camera
				this.mCamera.Position = this.Position;
				this.mCamera.Speed = velocity;
			}

			return stateId;
		}

		#endregion

		#region --- Alive sub-state callbacks ---

		private void OnEnterAliveSubState()
		{
			// start spawn animation
			this.PlayAnimation( EAnimationId.Spawn, false );

			// update display
			CPlayerDisplay display = this.Display as CPlayerDisplay;
			if( display != null )
			{
				display.UpdateDamageDisplay( this.Damage, this.MaxDamage );
			}
		}

		private int OnLoopAliveSubState( TTime elapsed )
		{
			// get current velocity
			float velocity = this.LinearVelocity.Length;

			// play sounds
			this.PlaySounds( velocity );

			// Returning Dead hands control to the Dead sub-state; every other frame keeps Alive.
			if( this.FullDamage )
			{
				return (int) CGameCharacter.ESubState.Dead;
			}

			return (int) CGameCharacter.ESubState.Alive;
		}
    
		private void OnLeaveAliveSubState()
		{
		}

		#endregion

		#region --- Dead sub-state callbacks ---

		private void OnEnterDeadSubState()
		{
			// stop momentum
			this.ResetLinearVelocity();

			// stop playing any animation (bones that are handled from code, fo example the lower body are not
			// affected by factor)
			this.StopUpperAnimation();

			// start death animation
			this.PlayAnimation( EAnimationId.Death, false );
      
			// hide crosshair
			this.ShowCrosshair( false );

			// Items are dropped on death only in online play.
			if( this.PlayingOnline )
			{
				// drop items
				this.DropItems();
			}

			// hide weapon
			this.HideWeapon();
		}

		private int OnLoopDeadSubState( TTime elapsed )
		{
			CGameCharacter.ESubState stateId = CGameCharacter.ESubState.Dead;

			// camera fall
			float t = CMath.Clamp( this.SubStateMachine.CurrentStateLoopTime.FloatSeconds / 3.0f, 0.0f, 1.0f );
			// Fall progress runs from 0 to 1 over the first three seconds in Dead and then holds
			// at 1; at 1.5 s, t is 0.5.
			this.mCamera.Fall( t );

			// The respawn goes back to the character's initial world matrix. Spawn already changes
			// to Alive, and this loop also returns Alive.
			if( this.IsRespawning )
			{
				// back at the starting position
				this.Spawn( this.CharacterParams.WorldMatrix.Translation, this.CharacterParams.WorldMatrix.Forward );
				stateId = CGameCharacter.ESubState.Alive;
			}

			return (int) stateId;
		}

		private void OnLeaveDeadSubState()
		{
		}

		#endregion
    
		#region --- Respawn ---

		/// <summary>
		/// Does nothing unless Dead is current, so a living player cannot be moved through this
		/// method.
		/// </summary>
		public override void Spawn( TVector3 position, TVector3 direction )
		{
			// from the dead state
			if( this.SubStateMachine.CurrentStateId == (int) CGameCharacter.ESubState.Dead )
			{
				// restart position && direction
				this.Position = position;
				this.ForwardVector = direction;
				this.SnapOrientation();

				// An update with zero elapsed time runs the base update, and the online position
				// broadcast, at the new position right away.
				this.Update( new TTime());

				// restart character visibility
				this.Visible = true;

				// stop playing any animation (bones that are handled from code, fo example the lower body are not
				// affected by factor)
				this.StopUpperAnimation();

				// restart damage display
				this.ClearDamage();

				// reset all weapons situation
				this.ResetWeapons();

				// select first gun
				this.SelectFirstWeapon();

				// reset camera roll
				this.mCamera.ResetRoll();

				// back to alive
				this.SubStateMachine.ChangeState( (int) CGameCharacter.ESubState.Alive );

				// The spawn message is sent only after the local state is back to Alive.
				if( this.PlayingOnline )
				{
					this.SendSpawnMessageToAllPlayers( position, direction );
				}
			}
		}

		#endregion

		#region --- Win/Lose ---

		/// <summary>
		/// Sets the label named "Text" on the layer and then opens it; a missing layer is ignored.
		/// </summary>
		private void OpenTransitionScreen( string layerName, string text )
		{
			CLayer layer = API.LayerManager.GetLayer( layerName );
			if( layer != null )
			{
				layer.ChangeLabelText( "Text", text );

				API.LayerManager.OpenLayer( layer );
			}
		}
		#endregion

		#region --- Results ---

		protected override bool ObjectiveAchieved
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The score is floored at 0, so a score of -3 from online deaths is recorded as 0.
		/// </summary>
		protected override CLevelResults.TEntry GetLevelResults( bool success )
		{
			// create entry and set results
			CLevelResults.TEntry entry = new CLevelResults.TEntry(this.Name)
			{
			    mTeam = Team,
                mScore = CMath.Max( 0, this.LevelScore ),
                mTime = this.LevelTime
			};

            return entry;
		}

		/// <summary>
		/// Only online play writes to the profile, adding the floored level score through
		/// UpdateOnlineScore.
		/// </summary>
		protected override void StoreLevelResultsInProfile( int levelIndex, bool success )
		{
			CProfileData profile = this.GetProfileData();
			if( profile != null )
			{
				if( this.PlayingOnline )
				{
					profile.UpdateOnlineScore( CMath.Max( 0, this.LevelScore ) );
				}
			}
		}
		
		/// <summary>
		/// When publishing is on, offline play submits the floored level score, while online play
		/// submits the profile's OnlineScore. The same value goes to both the global and local
		/// boards for this game mode and stage.
		/// </summary>
		protected override void SubmitScores( bool success )
		{
			bool publishScores = this.CharacterParams.PublishScores;
			if( publishScores )
			{
				int score = CMath.Max( 0, this.LevelScore );
				if( this.PlayingOnline )
				{
					// use online score as the main score while playing online
					CProfileData profile = this.GetProfileData();
					if( profile != null )
					{
						score = profile.OnlineScore;
					}
				}

				string playerName = this.Name;
				API.ScoreBoardManager.InsertGlobalScore( this.CharacterParams.GameModeId, this.CharacterParams.StageId,
					playerName, score );
				API.ScoreBoardManager.InsertLocalScore( this.CharacterParams.GameModeId, this.CharacterParams.StageId,
					playerName, score );
			}
		}

		#endregion

		#region --- CGameEntity callbacks ---

		protected override void OnIncreasedDamage( int points )
		{
			base.OnIncreasedDamage( points );

			// The damage bar is left alone once dead, but impact rumble still fires on every hit
			// when rumble is enabled.
			if( !this.IsDead )
			{
				// update display
				CPlayerDisplay display = this.Display as CPlayerDisplay;
				if( display != null )
				{
					display.UpdateDamageDisplay( this.Damage, this.MaxDamage );
				}
			}

			// rumble effect
			this.ApplyImpactRumble();
		}

		#endregion

		#region --- CGameCharacter callbacks ---

		public override void OnEnemyKilled()
		{
			this.IncreaseLevelScore();

			// update display
			CPlayerDisplay display = this.Display as CPlayerDisplay;
			if( display != null )
			{
				display.UpdateScoreDisplay( this.LevelScore );
			}
		}

		#endregion

		#region --- Sound ---

		private void PlaySounds( float velocity )
		{
			// run loop
			CSource runLoop = this.GetSoundSource( (int) ESoundSourceId.RunLoop );
			if( runLoop != null )
			{
				// number of steps per second in run animation
				const float NUM_STEPS_PER_SECOND = 0.5f;

				if( velocity > 0.0f )
				{
					// adjust play back based on the current velocity
					float timeFactor = velocity / NUM_STEPS_PER_SECOND;
					float stepTime = 1.0f / timeFactor;

					if( runLoop.IsStopped )
					{
						// set play back time depending on the velocity

						if( runLoop.StoppedTime.FloatSeconds > stepTime )
						{
							runLoop.Play();
						}
					}
				}
			}
		}
		#endregion

		#region --- Rumble ---

		private void UpdateFiringRumble()
		{
			IWeapon activeWeapon = this.ActiveWeapon;

			// vibrate right motor while firing
			IController controller = API.ControllerManager.GetController( this.ControllerId );
			// Right motor at 0.3 for 60 ms. It is re-armed on each Alive Playing frame while the
			// weapon fires, so it lasts as long as firing continues.
			if( ( controller != null ) && this.mRumbleEnabled &&
				( activeWeapon != null ) && activeWeapon.IsFiring)
			{
				controller.RightMotorVibrationAmount = 0.3f;
				controller.RightMotorVibrationTimer = TTime.FromMilliseconds( 60 );
			}
		}

		private void ApplyImpactRumble()
		{
			// apply rumble effect from left motor
			IController controller = API.ControllerManager.GetController( this.ControllerId );
			// Left motor at 0.8 for 100 ms, re-armed on every hit.
			if( ( controller != null ) && this.mRumbleEnabled )
			{
				controller.LeftMotorVibrationAmount = 0.8f;
				controller.LeftMotorVibrationTimer = TTime.FromMilliseconds( 100 );
			}
		}
		#endregion
        
		#region Sync triggers
        
        public void SyncTrigger(CTrigger trigger)
        {
            // Disables the local copy of a trigger picked up by another player, with no sound or
            // item effect.
            if (trigger != null)
            {
                trigger.Disable();
            }
        }

        public void SyncClock(TTime clock)
        {
            CPlayerDisplay display = this.Display as CPlayerDisplay;
            if (display != null)
            {
                display.UpdateTimeDisplay(clock);
            }
        }
		#endregion

		#region --- Online messages ---
        
		public void OnPlayerDamageMessage( CPlayerDamageMessage msg, 
			CRemoteCharacter shooter )
		{
			if( msg != null )
			{
				// Ignored once damage is full, so further hits on a dead player do not announce
				// the death again. Only the hit that reaches full damage broadcasts the death,
				// names the killer, takes a point from this player and, when the shooter's
				// character is known, gives that shooter a point.
				if( !this.FullDamage )
				{
					// add points to local damage from client
					this.IncreaseDamage( msg.DamagePoints, true );

					// emit blood particles at a collision point
					this.EmitBloodParticles( msg.ContactPoint );

					if( this.FullDamage )
					{
						//
						// This player was fatally damaged
						//  by the remote shooter
						//

						// broadcast message to all players
						this.SendPlayerDeadMessageToAllPlayers( msg.ShooterId );

						#region --- Player dead notification ---
                        
                        // show name of the killer on the screen
                        ISession session = API.SessionManager.Session;
                        // No notice is shown when there is no session or the shooter id is not
                        // found in it.
                        IPlayer killer = ( session != null ) ? session.GetPlayerById(msg.ShooterId) : null;
                        string killerName = ( killer != null ) ? killer.Name : null;
                        if( !string.IsNullOrEmpty( killerName ) )
                        {
                            this.ShowOnlineNotification(string.Format("{0} killed you", killerName),
                                TTime.FromMilliseconds( 3000 ));
                        }
						#endregion

						#region --- Score ---

						// update score
						this.DecreaseLevelScore();

						// update score on the screen
						CPlayerDisplay display = this.Display as CPlayerDisplay;
						if( display != null )
						{
							display.UpdateScoreDisplay( this.LevelScore );
						}

						if( shooter != null )
						{
							// shooter gets one more point
							shooter.OnEnemyKilled();
						}
						#endregion

					}
					else
					{
						// play impact animation
						this.PlayImpactAnimation();
					}
				}
			}
		}

		private void SendPlayerDeadMessageToAllPlayers( byte killerId )
		{
			this.SendMessageToAllPlayers( new CPlayerDeadMessage( this.OnlineId, killerId ) );
		}

		/// <summary>
		/// The named killer gains a point and sees "You killed" for 3 seconds; other players see
		/// who killed whom. Nothing happens without the victim's name, and a bystander also needs
		/// the killer's name.
		/// </summary>
		public void OnPlayerDeadMessage( CPlayerDeadMessage msg )
		{
			ISession session = API.SessionManager.Session;
			if( ( session != null ) && ( msg != null ) )
			{
				const int NOTIFICATION_DURATION = 3000;
				TTime timeout = TTime.FromMilliseconds( NOTIFICATION_DURATION );

				IPlayer victim = session.GetPlayerById( msg.VictimId );
				string victimName = ( victim != null ) ? victim.Name : null;

				if( !string.IsNullOrEmpty( victimName ) )
				{
					// local player killed
					if( this.OnlineId == msg.KillerId )
					{
						// print message and get one point
						this.ShowOnlineNotification(string.Format("You killed {0}", victimName), timeout);

						// add one point to this player
						this.IncreaseLevelScore();

						// show on the display
						CPlayerDisplay display = this.Display as CPlayerDisplay;
						if( display != null )
						{
							display.UpdateScoreDisplay( this.LevelScore );
						}
					}
					else
					{
						// local player is a bystander

						// remote player is the killer
						IPlayer killer = session.GetPlayerById( msg.KillerId );
						string killerName = ( killer != null ) ? killer.Name : null;

						if( !string.IsNullOrEmpty( killerName ) )
                        {
							this.ShowOnlineNotification(string.Format("{0} killed {1}", killerName, victimName),
								timeout);
						}
					}
				}
			}
		}
		#endregion

		#endregion

	}

	#endregion
}
