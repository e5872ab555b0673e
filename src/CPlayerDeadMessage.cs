namespace TaskForce2
{
	/// <summary>
	/// A player's death, sent by the victim to all players.
	/// </summary>
	public class CPlayerDeadMessage
	{
		public byte VictimId { get; private set; }
		public byte KillerId { get; private set; }

		public CPlayerDeadMessage( byte victimId, byte killerId )
		{
			VictimId = victimId;
			KillerId = killerId;
		}
	}
}
