/*
 * Drives the game through scripted runs to check its dialogs, menu bar, options and the files they
 * write. Each test builds a Play, calls Seen, then passes Run a lazy iterator of command strings.
 * The assertions between yields run only when Run pulls the next command, so they see the state
 * the previous command left. Locals assigned inside an iterator can be read after Run returns.
 * Statistics, settings and the save are checked both on screen, through GUI.LastTexts, and in the
 * JSON that play.Read returns.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Minesweeper3000.Tests.Play;

namespace Minesweeper3000.Tests
{
    /// <summary>The dialogs, the menu bar, saving and the next start.</summary>
    public class DialogTests
    {
        /// <summary>
        /// Matches whole texts only, so a label that merely contains the text does not count.
        /// </summary>
        static bool Shows(string text) { return GUI.LastTexts.Any(t => t.text == text); }

        /// <summary>
        /// The first click must come before the mine search, because the layout is only placed by
        /// the first reveal and that reveal is kept safe; the final wait gives the loss time to
        /// reach the game-over dialog.
        /// </summary>
        static IEnumerable<string> Lose()
        {
            yield return "click " + At(4, 4);
            var mine = Find((x, y) => Live.Mine[x, y]);
            yield return "click " + At(mine.x, mine.y);
            yield return "wait 2";
        }

        [Fact]
        public void WonAndLostGamesShowInStatisticsUntilReset()
        {
            using var play = new Play();
            play.Seen();
            play.Run(Games());
            IEnumerable<string> Games()
            {
                foreach (string c in PlayTests.ClearBoard()) yield return c;
                // The result dialog only appears after a delay, so the script waits before
                // clicking Play again.
                yield return "wait 1.5";
                yield return "click " + On("Play again");
                foreach (string c in Lose()) yield return c;
                yield return "click " + On("Play again");
                yield return "key F4";
                // One win and one loss give 2 played, 1 won and 50%, and because the loss came
                // last the streak reads as one loss.
                Assert.True(Shows("Games played: 2") && Shows("Games won: 1") && Shows("Win percentage: 50%") && Shows("Current streak: 1 loss"));
                // Cuts the best time out of the raw file, taking the text after "seconds": up to
                // the next comma, so a file holding "seconds":12.5, yields 12.5, which the dialog
                // must show exactly.
                Assert.True(Shows(play.Read("stats.json").Split("\"seconds\":")[1].Split(',')[0]));     // the best time
                Assert.Contains("\"played\":2,\"won\":1,", play.Read("stats.json"));
                // Reset asks for confirmation; only after Yes are both the dialog and the file
                // back at zero.
                yield return "click " + On("Reset");
                yield return "click " + On("Yes");
                Assert.True(Shows("Games played: 0"));
                Assert.Contains("\"played\":0,", play.Read("stats.json"));
            }
        }

        [Fact]
        public void OptionsSaveOnOkDropOnCancelAndAskDuringAGame()
        {
            using var play = new Play();
            play.Seen();
            play.Run(Options());
            IEnumerable<string> Options()
            {
                // Starting a game first makes the difficulty change ask whether to quit the game
                // in progress.
                yield return "click " + At(4, 4);
                yield return "key F5";
                yield return "click " + On("Intermediate");
                yield return "click " + On("OK");
                Assert.True(Shows("Changed game settings"));
                yield return "click " + On("Quit and start a new game with the new settings");
                Assert.Equal(16, Live.W);
                // Quitting the running game for the new settings counts it as played.
                Assert.Contains("\"played\":1,", play.Read("stats.json"));

                yield return "key F5";
                // Custom, then the height and width steps below, must give the 10 by 10 board
                // asserted after OK.
                yield return "click " + On("Custom");
                yield return "click " + On("+");            // height, by mouse
                yield return "key DownArrow";               // width, by keyboard
                yield return "key RightArrow";
                // Unticking Play sounds is what makes the saved file hold "sounds":false.
                yield return "click " + On("Play sounds");
                yield return "click " + On("OK");
                Assert.Equal((10, 10), (Live.W, Live.H));
                yield return "key F5";
                yield return "click " + On("Advanced");
                // Cancel drops the Advanced choice, so after the run the width stays 10 and the
                // saved difficulty stays 3.
                yield return "click " + On("Cancel");
            }
            Assert.Equal(10, Live.W);
            string saved = play.Read("settings.json");
            Assert.Contains("\"difficulty\":3,\"customWidth\":10,\"customHeight\":10,", saved);
            Assert.Contains("\"sounds\":false", saved);

            // Settings chosen in a dialog are there on the next start.
            play.Run(new string[0]);
            // An empty script still starts the game, which reads settings.json back.
            Assert.Equal((10, 10), (Live.W, Live.H));
        }

        [Fact]
        public void AppearanceAndTheGameMenuChangeStyleAndBoard()
        {
            using var play = new Play();
            play.Seen();
            play.Run(Looks());
            IEnumerable<string> Looks()
            {
                yield return "key F7";
                yield return "click " + On("Blossoms");
                yield return "click " + On("Jade Green");
                // Ticking the random choice is saved together with the two styles picked just
                // before, each as 1.
                yield return "click " + On("Randomly choose game style and board");
                yield return "click " + On("OK");
                Assert.Contains("\"gameStyle\":1,\"boardStyle\":1,\"randomArt\":true", play.Read("settings.json"));
                // Picking a style and a board from the Game menu sets both back to 0 and, as the
                // final assertion shows, turns the random choice off.
                yield return "click " + On("Game");
                yield return "click " + On("Change Game Style");
                yield return "click " + On("Mines");
                yield return "click " + On("Game");
                yield return "click " + On("Change Board");
                yield return "click " + On("Glacier Blue");
            }
            Assert.Contains("\"gameStyle\":0,\"boardStyle\":0,\"randomArt\":false", play.Read("settings.json"));
        }

        [Fact]
        public void TheMenuBarWorksFromTheKeyboard()
        {
            using var play = new Play();
            play.Seen();
            play.Run(Keys());
            IEnumerable<string> Keys()
            {
                // F10 opens the menu bar; one DownArrow and Return pick the item that opens the
                // statistics dialog.
                yield return "key F10";
                yield return "key DownArrow";
                yield return "key Return";
                Assert.True(Shows("Minesweeper 3000 statistics"));
                yield return "key Escape";
                yield return "key F10";
                // Four DownArrows, RightArrow into the submenu and one more DownArrow reach the
                // entry that sets gameStyle to 1.
                foreach (int i in Enumerable.Range(0, 4)) yield return "key DownArrow";
                yield return "key RightArrow";
                yield return "key DownArrow";
                yield return "key Return";
                Assert.Equal(1, Field<Settings>("settings").gameStyle);
                yield return "key F10";
                yield return "key RightArrow";
                // openMenu holds the index of the open menu, 0 for the first, and -1 once Escape
                // closes the bar.
                Assert.Equal(1, Field<int>("openMenu"));
                yield return "key Escape";
                Assert.Equal(-1, Field<int>("openMenu"));
            }
        }

        [Fact]
        public void ExitAsksDuringAGameSavesAndTheNextStartOffersTheGame()
        {
            using var play = new Play();
            play.Seen();
            // Filled in inside Exit and read by Offer after the first run has ended, since both
            // iterators capture these locals.
            int seed = 0;
            float time = 0f;
            string tiles = null;
            play.Run(Exit());
            IEnumerable<string> Exit()
            {
                yield return "click " + At(4, 4);
                yield return "wait 1";
                // With a game under way, "close" opens the exit question instead of quitting.
                yield return "close";
                Assert.True(Shows("Exit game"));
                yield return "click " + On("Don't exit");
                yield return "close";
                // Taken just before saving so the restored game can be compared field by field.
                seed = Live.Seed; tiles = Live.EncodeStates(); time = Field<float>("elapsed");
                yield return "click " + On("Exit and save my game");
                // Run should stop pulling commands once the game quits, so reaching this line
                // means the exit did not happen.
                Assert.Fail("the game should have quit");
            }
            Assert.True(Engine.Quitting);
            Assert.Contains(tiles, play.Read("savegame.json"));

            // The second run uses the same data folder, so it finds the save just written.
            play.Run(Offer());
            IEnumerable<string> Offer()
            {
                Assert.True(Shows("Saved game found"));
                yield return "click " + On("Yes");
                Assert.Equal((seed, tiles, time, Phase.Playing), (Live.Seed, Live.EncodeStates(), Field<float>("elapsed"), Field<Phase>("phase")));
                // The earlier "wait 1" must survive the save, so elapsed comes back above 0.9
                // seconds.
                Assert.True(time > 0.9f);
                // Loading the save removes its file.
                Assert.Null(play.Read("savegame.json"));
                // Game › Exit, without saving: a loss.
                yield return "click " + On("Game");
                yield return "click " + On("Exit");
                yield return "click " + On("Exit and don't save");
            }
            Assert.True(Engine.Quitting);
            Assert.Null(play.Read("savegame.json"));
            // Exiting without saving adds the game to the statistics as played.
            Assert.Contains("\"played\":1,", play.Read("stats.json"));
        }

        [Fact]
        public void AlwaysSaveAndAlwaysContinueSkipTheQuestionsAndNoDropsTheSave()
        {
            using var play = new Play();
            play.Seen(",\"autoSave\":true,\"autoContinue\":true");
            // With both options on, closing during a game quits without asking and writes the save
            // straight away.
            play.Run(new[] { "click 512 369", "close" });
            Assert.True(Engine.Quitting);
            string tiles = Live.EncodeStates();
            Assert.Contains(tiles, play.Read("savegame.json"));
            // The next start continues the save at once, with no saved-game offer in the dialog
            // list.
            play.Run(new[] { "text" });
            Assert.Equal(tiles, Live.EncodeStates());
            Assert.DoesNotContain(Dlg.SavedGame, Field<List<Dlg>>("dialogs"));

            // Calling Seen again without the options brings the questions back for the second
            // half.
            play.Seen();
            play.Run(new[] { "click 512 369", "close", "click 396 317" });
            play.Run(No());
            // Answering No to the offer deletes the save and leaves a fresh board with nothing
            // revealed.
            IEnumerable<string> No() { yield return "click " + On("No"); }
            Assert.Null(play.Read("savegame.json"));
            Assert.Equal(0, Live.Revealed);
        }

        [Fact]
        public void AnUnreadableSaveStartsANewGameWithATip()
        {
            using var play = new Play();
            // With tips on, the new game's own tip takes the place of this one.
            play.Seen(",\"autoContinue\":true,\"tips\":false");
            // The tiles value cannot be read back as a game, so the start must fall back to a new
            // one.
            play.Write("savegame.json", "{\"width\":9,\"height\":9,\"tiles\":\"333\"}");
            play.Run(Start());
            IEnumerable<string> Start()
            {
                Assert.True(Shows("The saved game couldn't be read, so a new game was started."));
                // The new game is 9 wide and has nothing revealed.
                Assert.Equal((9, 0), (Live.W, Live.Revealed));
                yield break;
            }
            Assert.Null(play.Read("savegame.json"));
        }

        [Fact]
        public void HelpAndAboutOpenAndClose()
        {
            using var play = new Play();
            play.Seen();
            play.Run(Help());
            IEnumerable<string> Help()
            {
                yield return "key F1";
                Assert.True(Shows("How to play"));
                yield return "click " + On("Close");
                yield return "click " + On("Help");
                yield return "click " + On("About Minesweeper 3000");
                Assert.True(Shows("Version 1.02"));
                yield return "click " + On("OK");
                // Both dialogs are closed, one by Close and one by OK, leaving the dialog list
                // empty.
                Assert.Empty(Field<List<Dlg>>("dialogs"));
            }
        }

        [Fact]
        public void TipsShowAtANewGameCloseWithTheCrossAndStopWhenTurnedOff()
        {
            const string Tip = "Click a tile to see how many mines touch it. Clear every safe tile to win.";
            using var play = new Play();
            play.Seen();
            play.Run(Tips());
            IEnumerable<string> Tips()
            {
                // A "text" step is needed before the first check so the tip has been drawn into
                // GUI.LastTexts.
                yield return "text";
                Assert.True(Shows(Tip));
                yield return "click " + On("×");
                Assert.False(Shows(Tip));
                yield return "key F5";
                yield return "click " + On("Show tips");
                yield return "click " + On("OK");
                // No game has been started, so F2 starts a new one without asking, and with tips
                // off it shows no tip.
                yield return "key F2";
                Assert.False(Shows(Tip));
            }
        }
    }
}
