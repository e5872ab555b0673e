/*
 * Ids for a character's particle emitters; Blood is the only one.
 */
namespace TaskForce2
{
	public enum EParticleEmitterId
	{
		Blood
	}
}
