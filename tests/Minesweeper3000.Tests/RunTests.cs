/*
 * Checks the parts around play: gamepad input and rumble, sound on and off, the self-test and
 * screenshot command-line runs, the 256-pixel icon texture, and how Persist reads, falls back and
 * stays off the disk. The two command-line tests write their output outside DataPath, then check
 * that the data folder was never made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;
using static Minesweeper3000.Tests.Play;

namespace Minesweeper3000.Tests
{
    /// <summary>Controller, sounds, the command-line runs, the icon, and Persist's own rules.</summary>
    public class RunTests
    {
        [Fact]
        public void PadMovesRevealsClosesDialogsOpensTheMenuAndRumblesOnALoss()
        {
            using var play = new Play();
            play.Seen();
            string said = play.Run(Pad());
            IEnumerable<string> Pad()
            {
                yield return "pad dpad/up";
                yield return "pad leftStick/left";
                yield return "pad rightTrigger";
                yield return "pad leftShoulder";
                // These four pad inputs must leave the selection on (3, 3), where buttonSouth then
                // reveals.
                Assert.Equal((3, 3), (Field<int>("selX"), Field<int>("selY")));
                yield return "pad buttonSouth";
                Assert.Equal(Tile.Revealed, Live.State[3, 3]);
                yield return "key F1";
                // buttonEast closes the Help dialog that F1 just opened.
                yield return "pad buttonEast";
                Assert.Empty(Field<List<Dlg>>("dialogs"));
                yield return "pad startButton";
                // startButton opens the first menu and selectButton closes the bar again.
                Assert.Equal(0, Field<int>("openMenu"));
                yield return "pad selectButton";
                Assert.Equal(-1, Field<int>("openMenu"));
                var m = Find((x, y) => Live.Mine[x, y]);
                foreach (string k in PlayTests.KeysTo(m.x, m.y)) yield return k;
                yield return "pad buttonSouth";
                Assert.True(Live.Lost);
                // The "text" dump between the two waits marks a point 0.3 seconds after the loss
                // in the log.
                yield return "wait 0.3";
                yield return "text";
                yield return "wait 0.3";
            }
            // The rumble starts with the loss and stops after its half second, not before.
            int shown = said.LastIndexOf("MINESWEEPER 3000");
            // IndexOf gives -1 if the rumble never started, which the range also rejects; the
            // start must come before the last dump and the stop after it.
            Assert.InRange(said.IndexOf("rumble 0.6 0.6"), 0, shown);
            Assert.True(said.IndexOf("rumble 0 0") > shown);
        }

        [Fact]
        public void ARevealSoundsUntilPlaySoundsIsUntickedInOptions()
        {
            using var play = new Play();
            play.Seen();
            string said = play.Run(Sounds());
            IEnumerable<string> Sounds()
            {
                yield return "click " + At(4, 4);
                yield return "key F5";
                yield return "click " + On("Play sounds");
                yield return "click " + On("OK");
                // Any hidden tile will do for the flag, since the first click has already placed
                // the mines.
                var (x, y) = Find((x, y) => Live.State[x, y] == Tile.Hidden);
                yield return "click " + At(x, y) + " right";
                Assert.Equal(Tile.Flag, Live.State[x, y]);
            }
            // The reveal before the options change is heard; the flag after it is not.
            Assert.Matches("sound (Cascade|Click)", said);
            Assert.DoesNotContain("sound Flag", said);
        }

        [Fact]
        public void SelfTestReportsFourPassedStepsAndLeavesThePlayersDataAlone()
        {
            using var play = new Play();
            // The report goes to an out folder beside DataPath, so writing it does not create the
            // data folder.
            string report = Path.Combine(play.DataPath, "..", "out", "self-test.json");
            play.Launch("", "--self-test", report);
            using var json = JsonDocument.Parse(File.ReadAllText(report));
            var steps = json.RootElement.GetProperty("steps");
            Assert.Equal(4, steps.GetArrayLength());
            foreach (JsonElement step in steps.EnumerateArray()) Assert.True(step.GetProperty("passed").GetBoolean(), step.ToString());
            // The self-test leaves no data folder behind.
            Assert.False(Directory.Exists(play.DataPath));
        }

        [Fact]
        public void AScreenshotRunCapturesItsNamedSceneAndQuits()
        {
            using var play = new Play();
            string png = Path.Combine(play.DataPath, "..", "out", "lost.png");
            string shown = play.Launch("wait 1.8\ntext\n", "--screenshot", png, "-screen-width", "800", "-screen-height", "600");
            // The text dump after 1.8 seconds must include the game-over dialog.
            Assert.Contains(" Game over", shown);
            byte[] bytes = File.ReadAllBytes(png);
            // The first four bytes must be the PNG signature, and bytes 16 to 23 hold the image
            // width and height as big-endian 32-bit numbers, which must match the requested 800 by
            // 600.
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, bytes[..4]);
            Assert.Equal((800, 600), (bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19], bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23]));
            Assert.False(Directory.Exists(play.DataPath));
        }

        [Fact]
        public void TheIconIsTheEmblemAt256Pixels()
        {
            Texture2D icon = Theme.LogoForIcon();
            Assert.Equal((256, 256), (icon.width, icon.height));
            // The corner is fully transparent and the centre opaque to three decimal places.
            Assert.Equal(0f, icon.GetPixel(0, 0).a);
            Assert.Equal(1f, icon.GetPixel(128, 128).a, 3);
        }

        [Fact]
        public void PersistFallsBackOnMissingOrBrokenFilesAndATestRunTouchesNothing()
        {
            using var play = new Play();
            // Points Persist at this test's own folder before Init.
            Application.persistentDataPath = play.DataPath;
            Persist.Init(false);
            // A missing settings file gives default settings with firstPlay true, and so does a
            // broken one.
            Assert.True(Persist.Load<Settings>("settings.json").firstPlay);
            play.Write("settings.json", "not json");
            Assert.True(Persist.Load<Settings>("settings.json").firstPlay);
            play.Write("savegame.json", "{\"width\":9,\"height\":9,\"tiles\":\"3\"}");
            // HasSave only sees that the file exists; LoadGame returns null both for tiles it
            // cannot read and for JSON that is cut short.
            Assert.True(Persist.HasSave());
            Assert.Null(Persist.LoadGame());
            play.Write("savegame.json", "{");
            Assert.Null(Persist.LoadGame());

            // In test-run mode Persist reports no save even though one is on disk, and neither
            // DeleteGame nor Save changes the folder.
            Persist.Init(true);
            Assert.False(Persist.HasSave());
            Persist.DeleteGame();
            Persist.Save("stats.json", new Stats());
            Assert.True(Persist.Load<Settings>("settings.json").firstPlay);
            // Only the two files this test wrote itself are left: no stats.json was created and
            // the save was not deleted.
            Assert.Equal(new[] { "savegame.json", "settings.json" }, Array.ConvertAll(Directory.GetFiles(play.DataPath), Path.GetFileName).Order());
        }
    }
}
