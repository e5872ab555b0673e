using Engine;
using Engine.Games.Action;

namespace TaskForce2
{
    /// <summary>
    /// This console's copy of another console's player. It takes no damage here: a bullet of ours
    /// that hits it is sent to its console, which reports back the kill.
    /// </summary>
    public class CRemoteCharacter : CGameCharacter
    {
        public CRemoteCharacter(CCharacterParams param)
            : base(param)
        {
        }

        public override void OnEnemyKilled()
        {
            IncreaseLevelScore();
        }

        protected override void OnBulletImpact(TVector3 contactPoint, int damagePoints, int shooterEntityId, byte shooterOnlineId)
        {
            base.OnBulletImpact(contactPoint, damagePoints, shooterEntityId, shooterOnlineId);

            // Team mates are spared, as on every console.
            if (!IsSameTeam(shooterEntityId))
            {
                SendMessageToPlayer(new CPlayerDamageMessage(shooterOnlineId, damagePoints, contactPoint));
            }
        }

        protected override CLevelResults.TEntry GetLevelResults(bool success)
        {
            return new CLevelResults.TEntry(Name) { mTeam = Team, mScore = CMath.Max(0, LevelScore), mTime = LevelTime };
        }
    }
}
