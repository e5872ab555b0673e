/*
 * Sets up the session browser: scroll timing, title and status label names, a row format, and
 * limits of six players in total and one local player. It supplies the layer hooks that the base
 * menu calls. Session events go to the MultiplayerGameMode layer, which is also the layer opened
 * to enter an online game. A version mismatch opens one of two dialogs. The open, close and update
 * overrides only call the base.
 */
using Engine;
using Engine.Graphics;
using Engine.Input;
using Engine.Input.API;
using Engine.Audio;
using Engine.Audio.API;
using Engine.Storage.API;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Graphics.API;
using Engine.Network.API;
using Engine.Games.API;
using Engine.Online.API;
using Engine.Avatars.API;
using Engine.Games;
using Engine.Online;

namespace TaskForce2
{
    /// <summary>
    /// 
    /// </summary>
    public class CSessionsScreen : CSessionsMenu
    {
        public CSessionsScreen(CLayerParams param)
            : base(param)
        {
            this.ScrollingDelay = TTime.FromMilliseconds(150);
            this.XboxLiveTitleLabel = "XboxLiveTitle";
            this.SystemLinkTitleLabel = "SystemLinkTitle";
            this.StatusLabel = "Status";
            // Columns are the name left-aligned in 16, then two one-wide counts joined by a slash
            // (for example 3/6), then fields of width 4 and 7.
            this.SessionInfoFormat = "{0,-16}  {1,1}/{2,1}  {3,4}  {4,7}";
            this.MaxPlayers = 6;
            this.MaxLocalPlayers = 1;
        }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }

        protected override ISessionEventHandler SessionEventHandler
        {
            // Returns null when the layer is missing or is not a CMultiplayerGameMode.
            get {  return API.LayerManager.GetLayer("MultiplayerGameMode") as CMultiplayerGameMode; }
        }

        protected override void OpenOnlineGameModeLayer()
        {
            API.LayerManager.OpenLayer("MultiplayerGameMode");
        }

        protected override void OpenVersionMismatchDialog(bool olderVersion)
        {
            // A true olderVersion opens OlderVersionDialog; otherwise NewerVersionDialog opens.
            API.LayerManager.OpenLayer(olderVersion ? "OlderVersionDialog" : "NewerVersionDialog");
        }

        protected override void ShowUpArrow(bool show)
        {
            this.HideWindow("UpArrow", !show);
        }

        protected override void ShowDownArrow(bool show)
        {
            this.HideWindow("DownArrow", !show);
        }

        protected override void ShowButtons(bool show)
        {
            // Join and the A/B/X/Y hint need both visible buttons and focus. Without focus, the
            // B/X/Y hint shows in its place. When the buttons are hidden, all of these are hidden.
            this.HideWindow("Join", (!show) || (!this.ShowFocus));
            this.HideWindow("Back", !show);
            this.HideWindow("Host", !show);
            this.HideWindow("Refresh", !show);
            this.HideWindow("ABXYButtons", (!show) || (!this.ShowFocus));
            this.HideWindow("BXYButtons", (!show) || (this.ShowFocus));
        }
    }
}
