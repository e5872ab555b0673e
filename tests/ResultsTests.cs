/*
 * Chooses level options through menu inputs, starts the level, then reaches a score or time limit
 * and checks the results dialog and score boards.
 */
using Xunit;

namespace TaskForce2.Tests
{
	public class ResultsTests : CGameTest
	{
		[Fact]
		public void ScoreLimitEndsLevelWithResultsAndBoards()
		{
			// Firing for one second scores 100, reaching the score limit chosen in the menu.
			Play( "A", "Down", "Down", "Down", "Left", "Up", "Up", "Up", "A", "", "RightTrigger 1", "Wait 1000", "RightTrigger 0" );
			Assert.Contains( "Layers: MainMenu > SinglePlayerGameMode > LevelResultsDialog\n    Description: Training ground\n" +
				"    GameOver\n    Name: Player1\n    Score: Score: 100\n    Time:  Time: 0m 00s\n", mScreen );

			Play( "A", "Down", "Down", "Down", "A" );
			Assert.Contains( "Row1:   1  Player1                 100", mScreen );
			Assert.Contains( "Row1:   1  Player1                 100", Play( "Y" ) );
		}

		[Fact]
		public void TimeLimitEndsLevel()
		{
			// Waiting 59.5 s keeps the clock at 00:59, just under the one-minute limit.
			Play( "A", "Down", "Down", "Left", "Up", "Up", "A", "", "Wait 59500" );
			Assert.Contains( "Time: 00:59", mScreen );

			Play( "Wait 1000" );
			Assert.Contains( "Score: Score: 0\n    Time:  Time: 1m 00s", mScreen );
			// B leaves the results back to the main menu.
			Assert.Contains( "Layers: MainMenu\n", Play( "B", "" ) );
		}
	}
}
