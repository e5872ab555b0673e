/*
 * Runs the built TaskForce2.dll as a child dotnet process, writes pad input lines to its standard
 * input and checks the text it prints.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TaskForce2.Tests
{
	public class StartTests
	{
		private static string Run( string input )
		{
			string dll = Path.Combine( System.AppContext.BaseDirectory, "TaskForce2.dll" );
			ProcessStartInfo info = new ProcessStartInfo( "dotnet", "\"" + dll + "\"" )
			{
				RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
			};
			using ( Process process = Process.Start( info ) )
			{
				process.StandardInput.Write( input );
				// Closing input marks the end of the pad lines so the program can finish and
				// ReadToEnd can return.
				process.StandardInput.Close();
				// Output is read fully before WaitForExit so a full output pipe cannot stall the
				// child.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		[Fact]
		public void ProgramOpensMainMenuAndFollowsPadLines()
		{
			string output = Run( "Down\nA\n" );

			Assert.StartsWith( "Layers: MainMenu\n  > [SinglePlayer]", output );
			Assert.Contains( "> Down\nLayers: MainMenu\n    [SinglePlayer]\n  > [Multiplayer]", output );
			Assert.Contains( "> A\nLayers: MainMenu > SessionsScreen", output );
		}

		[Fact]
		public void FaultShowsErrorScreen()
		{
			// A Wait line with a non-numeric argument must produce the error screen.
			Assert.Contains( "== Error ==", Run( "Wait soon\n" ) );
		}
	}
}
