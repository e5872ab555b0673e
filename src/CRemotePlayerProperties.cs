namespace TaskForce2
{
	/// <summary>
	/// What a gamer tells the others of a session: the character template it plays.
	/// </summary>
	public class CRemotePlayerProperties
	{
		public int CharacterTemplateIndex { get; private set; }

		public CRemotePlayerProperties( int characterTemplateIndex )
		{
			CharacterTemplateIndex = characterTemplateIndex;
		}
	}
}
