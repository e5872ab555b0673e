/*
 * Epilogue splash screen that the player can skip, set to poll only active controllers for input.
 */
using Engine;
using Engine.Gui;
using Engine.Games;
using Microsoft.Xna.Framework;

namespace TaskForce2
{
    public class CEpilogueScreen : CSkippableSplashScreen
    {
        public CEpilogueScreen(CLayerParams param)
            : base(param)
        {
            PollActiveControllersOnly = true;
        }
    }
}
