namespace TaskForce2
{
	/// <summary>
	/// The sound sources that CGameCharacter adds.
	/// </summary>
	public enum ESoundId
	{
		Foot,
		Fall,
		Impact
	}
}
