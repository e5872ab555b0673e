namespace TaskForce2
{
	/// <summary>
	/// The run loop is the footstep source.
	/// </summary>
	public enum ESoundSourceId
	{
		RunLoop = ESoundId.Foot
	}
}
