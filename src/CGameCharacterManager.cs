/*
 * Chooses which character template the local and remote players use, and where characters spawn in
 * the arena. Spawn point names are parsed once from the level parameters at construction and kept
 * for the life of the manager. GetStartingPosition maps a character index onto one of those names
 * and looks up that scenery bone's transform. It then builds a world matrix at the bone, facing
 * along the bone's forward direction flattened to the ground plane. It falls back to the identity
 * matrix when there are no names or the bone lookup fails.
 */
using Engine;
using Engine.Input;
using Engine.Input.API;
using Engine.Logic;
using Engine.Logic.API;
using Engine.Games;
using Engine.Games.API;
using Engine.Games.Action;
using Engine.Online;
using Engine.Online.API;

namespace TaskForce2
{
	#region --- CGameCharacterManager ---

	/// <summary>
	/// 
	/// </summary>
	public class CGameCharacterManager : CCharacterManager
	{

		#region --- Attributes ---
        
		private string[] mPlayerSpawnPoints;

		#endregion

		#region --- Constructor ---

		/// <summary>
		/// 
		/// </summary>
		public CGameCharacterManager( CLevelParams param )
			: base( param )
		{
            // Scenery bone names parsed from the level's comma-separated list; GetStartingPosition
            // reads them for every character it places.
            mPlayerSpawnPoints = CStringHelper.SplitCommaSeparated( param.LocalCharacterSpawnPoints, true );

		}
        
        #endregion
			
		#region --- Methods ---

		#region Players

		private CProfileData GetProfileData()
		{
			return API.ControllerManager.GetProfileData<CProfileData>(
				EControllerId.ControllerId1 );
		}

		/// <summary>
		/// Offsets the first controller's profile choice, so a profile CharacterIndex of 2 yields
		/// template 10; with no profile the result is 8.
		/// </summary>
		protected override int GetLocalCharacterTemplateIndex()
		{
			CProfileData profileData = this.GetProfileData();

			// player templates start at index 8
			return ( 8 + ( ( profileData != null ) ?

				profileData.CharacterIndex : 0 ) );
		}

		protected override int GetRemoteCharacterTemplateIndex( IPlayer remotePlayer )
		{
			CRemotePlayerProperties remotePlayerProperties = remotePlayer.CustomData as
				CRemotePlayerProperties;

			// A remote player without CRemotePlayerProperties attached falls back to template 0,
			// not to the local base of 8.
			return ( ( remotePlayerProperties == null ) ? 0 : 
				remotePlayerProperties.CharacterTemplateIndex );
		}

		#endregion
        
		#region Starting position

		protected override TMatrix GetStartingPosition( CCharacterParams characterParams,
			int index, int numCharacters, CArena arena )
		{
			// specify default position as the origin
			TMatrix startingPosition = TMatrix.Identity;

			if( ( mPlayerSpawnPoints != null ) && mPlayerSpawnPoints.Length > 0 )
			{
				TMatrix spawnPointTransform = TMatrix.Identity;

				// limit index  between 0 and max size of spawn points array
				index = CMath.Clamp( index, 0, mPlayerSpawnPoints.Length - 1 );

				// Indices past the end reuse the last spawn point. With three names, index 5
				// clamps to 2 and a negative index to 0, so several characters may share one
				// point.
				if( arena.GetSceneryModelBoneTransform( mPlayerSpawnPoints[ index ],
					ref spawnPointTransform ) )
				{
					TVector3 pos = spawnPointTransform.Translation;
					TVector3 forward = spawnPointTransform.Forward;

					// direction only on the XZ plane
					forward.Y = 0.0f;

					// Zeroing Y before normalizing keeps the character upright when the bone is
					// tilted; it faces the bone's horizontal heading.
					startingPosition = TMatrix.CreateWorld( pos, forward.GetNormalized() );
				}
			}

			return startingPosition;
		}
		#endregion
			
		#endregion

	}
	#endregion
}
