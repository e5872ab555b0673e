namespace TaskForce2
{
	/// <summary>
	/// Animations, in the order of the character templates' animation names. The death animation
	/// is the fall whose events CGameCharacter handles, so Fall names it too.
	/// </summary>
	public enum EAnimationId
	{
		Idle,
		Walk,
		WalkBackwards,
		WalkLeft,
		WalkRight,
		Run,
		Swap,
		Reload,
		Spawn,
		Hit,
		Death,
		Fall = Death
	}
}
