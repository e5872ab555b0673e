/*
 * Results dialog filled from the CLevelResults passed when it opens. Game mode 2 sorts the entries
 * by score and fills an eight-row table, while any other mode shows the first entry's name, score
 * and time. With team play, read from the layer's custom data, the table shows two teams of four
 * and one team-win banner. ShowLabel keeps each label's visibility and text in step.
 */
using Engine;
using Engine.Gui;
using Engine.Games.Action;

namespace TaskForce2
{
    public class CLevelResultsDialog : Engine.Gui.CDialog
    {
        private bool mTeamPlay;

        public CLevelResultsDialog(Engine.Gui.CLayerParams param) : base(param)
        {
            // Team play comes from the layer's own custom data, not from the results object.
            CPropertyParser customDataParser = new CPropertyParser(param.CustomData);
            mTeamPlay = customDataParser.GetBoolProperty("TeamPlay");
        }

        protected override void OnOpen(object param)
        {
            // The base receives null rather than the results; a parameter that is not
            // CLevelResults leaves the dialog unfilled.
            base.OnOpen(null);
            CLevelResults results = param as CLevelResults;

            if (results != null)
            {
                if (results.GameModeId == 2)
                {
                    // Sorting first puts the multiplayer rows in score order.
                    results.SortByScore();
                    ShowMultiplayerResults(results);
                }
                else
                {
                    ShowSinglePlayerResults(results);
                }
                PlaySounds(results);
            }
        }

        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
        }

        private void PlaySounds(CLevelResults results)
        {
        }

        private void ShowLabel(Engine.Gui.CLabel label, bool show, string text)
        {
            if (label != null)
            {
                // the label is not hidden if it's parent window is hidden (Level or GameOver),
                // so both the parent and the label are hidden/shown, otherwise the label would
                // be displayed regardless of who won, or what game mode is being played 

                HideWindow(label.Name, !show);

                if (show)
                {
                    // Text is set only when showing, so hidden labels keep their previous text and
                    // a null text is never written.
                    label.Text = new System.Text.StringBuilder(text);
                }
            }
        }

        private void ShowSinglePlayerResults(CLevelResults results)
        {
            bool objectiveAchieved = results.ObjectiveAchieved;

            ChangeLabelText("Description", new System.Text.StringBuilder(results.LevelDescription));
            HideWindow("LevelCompleted", !objectiveAchieved);
            HideWindow("GameOver", objectiveAchieved);

            Engine.Gui.CLabel nameLabel = GetWindow("Name") as Engine.Gui.CLabel;
            Engine.Gui.CLabel scoreLabel = GetWindow("Score") as Engine.Gui.CLabel;
            Engine.Gui.CLabel timeLabel = GetWindow("Time") as Engine.Gui.CLabel;

            // Only the first entry is shown; if it is not valid, the name, score and time labels
            // are left as they were.
            var entry = results.GetEntry(0);

            if (entry.Valid)
            {
                ShowLabel(nameLabel, true, entry.mPlayerName);
                ShowLabel(scoreLabel, true, "Score: " + entry.mScore.ToString());

                int minutes, seconds, millis;
                entry.mTime.GetAsStopWatch(out minutes, out seconds, out millis);
                // Minutes are unpadded and seconds padded to two digits, milliseconds are dropped,
                // e.g. 3 min 7 s gives " Time: 3m 07s".
                ShowLabel(timeLabel, true, " Time: " + minutes.ToString() + "m " + seconds.ToString("0#") + "s");
            }
        }

        private void ShowMultiplayerResults(CLevelResults results)
        {
            bool objectiveAchieved = results.ObjectiveAchieved;

            ChangeLabelText("Description", new System.Text.StringBuilder(results.LevelDescription));
            // GameOver is hidden in team play; both team banners are hidden first so that only the
            // winner is shown below.
            HideWindow("GameOver", mTeamPlay);
            HideWindow("AlphaTeamWins", true);
            HideWindow("BravoTeamWins", true);

            if (mTeamPlay)
            {
                // Team 0 is Alpha and wins ties, e.g. 300 against 300 shows AlphaTeamWins.
                bool alphaWins = results.ComputeTeamScore(0) >= results.ComputeTeamScore(1);

                HideWindow("AlphaTeamWins", !alphaWins);
                HideWindow("BravoTeamWins", alphaWins);
            }

            // Rows Name1 to Name8 and Score1 to Score8 are hidden first, so rows left over from
            // earlier content stay hidden when fewer entries exist.
            for (int i = 0; i < 8; ++i)
            {
                Engine.Gui.CLabel nameLabel = GetWindow("Name" + (i + 1).ToString()) as Engine.Gui.CLabel;
                Engine.Gui.CLabel scoreLabel = GetWindow("Score" + (i + 1).ToString()) as Engine.Gui.CLabel;

                ShowLabel(nameLabel, false, null);
                ShowLabel(scoreLabel, false, null);

                // Team play visits all eight slots whatever NumEntries is and relies on
                // entry.Valid to skip empty ones.
                if (mTeamPlay || i < results.NumEntries)
                {
                    var entry = mTeamPlay ? GetEntry(results, i) : results.GetEntry(i);

                    if (entry.Valid)
                    {
                        ShowLabel(nameLabel, true, entry.mPlayerName);
                        ShowLabel(scoreLabel, true, entry.mScore.ToString());
                    }
                }
            }
        }

        CLevelResults.TEntry GetEntry(CLevelResults results, int index)
        {
            if (!mTeamPlay)
            {
                return results.GetEntry(index);
            }
            else
            {
                // Rows map to team index / 4 and slot index % 4, e.g. index 5 is team 1, slot 1;
                // rows 1–4 are team 0 and rows 5–8 team 1.
                return results.GetEntry(index / 4, index % 4);
            }
        }
        }
}
