/*
 * Handles online play. Before the level starts, it stores the profile's character index as the
 * local player's session custom data. As the session's event handler, it hands each incoming
 * message to the local character. Each message is matched by its type: damage, death, trigger or
 * clock. A message of any other type, or one that arrives while there is no local CLocalCharacter,
 * is dropped.
 */
using Engine.Games.Action;
using Engine.Gui;
using Engine.Input;
using Engine.Online;

namespace TaskForce2
{
    /// <summary>
    /// The online game mode, and the session's event handler: what other consoles send goes to the
    /// local player.
    /// </summary>
    public class CMultiplayerGameMode : CGameMode, ISessionEventHandler
    {
        public CMultiplayerGameMode(CLayerParams param)
            : base(param)
        {
        }

        /// <summary>
        /// The other consoles create this gamer's character from the profile's soldier.
        /// </summary>
        public override void StartLevel()
        {
            ISession session = Engine.Online.API.SessionManager.Session;
            // The profile is always read from the first controller, and its CharacterIndex becomes
            // the template index that the other gamers see.
            CProfileData profile = Engine.Input.API.ControllerManager.GetProfileData<CProfileData>(EControllerId.ControllerId1);

            // Offline there is no session, so no custom data is set, but the level still starts
            // below.
            if (session != null && profile != null)
            {
                session.LocalPlayer.CustomData = new CRemotePlayerProperties(profile.CharacterIndex);
            }

            base.StartLevel();
        }

        public void OnMessageReceived(IPlayer sender, object message)
        {
            // If CharacterManager is null or its local character is not a CLocalCharacter, this is
            // null and the message is ignored.
            CLocalCharacter local = CharacterManager != null ? CharacterManager.LocalCharacter as CLocalCharacter : null;

            if (local == null)
            {
                return;
            }

            // Each `as` gives null for any other type, so at most one branch below runs, tested in
            // the order damage, death, trigger, clock.
            CPlayerDamageMessage damage = message as CPlayerDamageMessage;
            CPlayerDeadMessage dead = message as CPlayerDeadMessage;
            CTriggerMessage trigger = message as CTriggerMessage;
            CClockMessage clock = message as CClockMessage;

            if (damage != null)
            {
                // The shooter is looked up by the online id carried in the message; if that
                // character is not a CRemoteCharacter, the handler receives null.
                local.OnPlayerDamageMessage(damage, CharacterManager.GetCharacterByOnlineId(damage.ShooterId) as CRemoteCharacter);
            }
            else if (dead != null)
            {
                local.OnPlayerDeadMessage(dead);
            }
            else if (trigger != null && trigger.TriggerIndex < CharacterManager.Arena.Triggers.Count)
            {
                // The index is used as a position in this console's arena trigger list, and the
                // condition above drops any index at or past its Count.
                local.SyncTrigger(CharacterManager.Arena.Triggers[trigger.TriggerIndex]);
            }
            else if (clock != null && sender.IsHost)
            {
                // Clients show the host's clock.
                local.SyncClock(clock.Clock);
            }
        }
    }
}
