using Engine;

namespace TaskForce2
{
	/// <summary>
	/// A hit by the shooter's bullet, sent to the console of the player it hit.
	/// </summary>
	public class CPlayerDamageMessage
	{
		public byte ShooterId { get; private set; }
		public int DamagePoints { get; private set; }
		public TVector3 ContactPoint { get; private set; }

		public CPlayerDamageMessage( byte shooterId, int damagePoints, TVector3 contactPoint )
		{
			ShooterId = shooterId;
			DamagePoints = damagePoints;
			ContactPoint = contactPoint;
		}
	}
}
