using Engine.Games;

namespace TaskForce2
{
	/// <summary>
	/// The player's profile: the common options plus the game's own. Options are spinner indices,
	/// where 1 means On for the Off/On spinners.
	/// </summary>
	public class CProfileData : CCommonProfileData
	{

		#region --- Constructor ---

		public CProfileData()
		{
			this.AutoReloading = 1;
			this.AimingAssistanceEnabled = true;
		}
		#endregion

		#region --- Properties ---

		public int CharacterIndex { get; set; }

		public int AutoReloading { get; set; }

		public bool AimingAssistanceEnabled { get; set; }

		public int OnlineScore { get; private set; }

		public bool AutoReloadingEnabled
		{
			get { return ( this.AutoReloading == 1 ); }
		}

		public bool YAxisInverted
		{
			get { return ( this.InvertYAxis == 1 ); }
		}

		public bool RumbleEnabled
		{
			get { return ( this.Rumble == 1 ); }
		}
		#endregion

		#region --- Methods ---

		/// <summary>
		/// Adds a level's score to the online total.
		/// </summary>
		public void UpdateOnlineScore( int score )
		{
			this.OnlineScore += score;
		}
		#endregion

	}
}
