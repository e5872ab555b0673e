/*
 * Entry point that registers the current assembly for reflection and runs the action game built
 * from the GameParamsXbox parameters. Without a debugger attached, any exception escaping the game
 * resets the physics simulator and runs an exception handler screen using the debug font. With a
 * debugger attached, exceptions are left uncaught so they reach the debugger.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Engine;
using Engine.Games;
using Engine.Games.Action;
using Engine.Physics.API;
using Engine.Graphics.API;
using Engine.Graphics;

namespace TaskForce2
{
    static class Program
    {
        private const string mGameParamsFileName = "GameParamsXbox";

        static void Main(string[] args)
        {
            CReflectionHelper.AddCurrentAssembly();

            if (!System.Diagnostics.Debugger.IsAttached)
            {
                try 
                {
                    using (CActionGame game = new CActionGame(mGameParamsFileName, "ActionGameParams"))
                    {
                        game.Run();
                    }
                }
                catch (Exception e)
                {
                    // Resets the physics simulator before the exception handler screen runs.
                    Simulator.Reset();

                    using (CExceptionHandler handler = new CExceptionHandler(e, "fonts\\Debug"))
                    {
                        handler.Run();
                    }
                }
            }
            else
            {
                using (CActionGame game = new CActionGame(mGameParamsFileName, "ActionGameParams"))
                {
                    game.Run();
                }
            }
        }
    }
}
