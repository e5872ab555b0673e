/*
 * Loading screen that shows the level description from the CLevelParams it opens with, and keeps a
 * BlackScreen layer open while it is open.
 */
using Engine;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Games;
using Microsoft.Xna.Framework;

namespace TaskForce2
{
    public class CLoadingScreen : Engine.Games.CLoadingScreen
    {
        public CLoadingScreen(CLayerParams param) : base(param)
        {
        }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
            var levelParams = param as Engine.Games.Action.CLevelParams;
            // Any other or null parameter gives an empty description.
            string description = levelParams != null ? levelParams.LevelDescription : "";
            ChangeLabelText("LevelDescription", description);
            LayerManager.OpenLayer("BlackScreen", null);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
            LayerManager.CloseLayer("BlackScreen");
        }
    }
}
