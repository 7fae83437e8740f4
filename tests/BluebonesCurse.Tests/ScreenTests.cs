/*
 * Drives the game's screens through key and button presses: the press-start and main menus, trial
 * buying, speeches, pause, level reloads and transitions, saving and continuing, credits, results
 * and the purchase splash. Each test puts a screen on the stack with StartAt, feeds input with
 * Press, Hold or HoldUntil, then checks Top, the stack of Screens or private fields read by name.
 * Tests run as the trial unless wrapped in FullGame. Levels written with WriteLevel are loaded by
 * name, just like the shipped ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HalloweenGame;
using HalloweenGame.Actors;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static BluebonesCurse.Tests.TestGame;

namespace BluebonesCurse.Tests
{
    /// <summary>
    /// The screens as a player goes through them
    /// </summary>
    public class ScreenTests
    {
        /// <summary>
        /// Where HalloweenGlobals' save and completion files land, so tests can check for them or
        /// delete them.
        /// </summary>
        static string SavePath { get { return Path.Combine(SaveFolder, HalloweenGlobals.SAVE_FILE_NAME); } }

        static string CompletionPath { get { return Path.Combine(SaveFolder, HalloweenGlobals.COMPLETION_FILE_NAME); } }

        /// <summary>
        /// The menu entries and the selected index are private fields, read by name.
        /// </summary>
        static List<string> Entries(MainMenuScreen menu)
        {
            return (List<string>)Field(menu, "menuEntries");
        }

        static int Selection(GameScreen menu)
        {
            return (int)Field(menu, "currentSelection");
        }

        static PlayScreen Play
        {
            // Single fails when the stack holds no PlayScreen or more than one, so every use also
            // checks there is exactly one.
            get { return Screens.OfType<PlayScreen>().Single(); }
        }

        /// <summary>
        /// Presses Enter until the speech on top has closed
        /// </summary>
        static void CloseSpeech()
        {
            Assert.IsAssignableFrom<SpeechScreen>(Top);
            // At most five Enters are pressed, so a speech that never closes fails the last
            // assertion instead of looping forever.
            for (int i = 0; i < 5 && Top is SpeechScreen; i++)
                Press(Keys.Enter);
            Assert.IsNotType<SpeechScreen>(Top);
        }

        /// <summary>
        /// Writes a save game at the level as the play screen does
        /// </summary>
        static void SaveAt(string levelName)
        {
            // PastPressStart comes first because pressing Start is what creates
            // HalloweenGlobals.SaveDevice; the saved 61 s and 2 pumpkins are checked again after a
            // Continue.
            PastPressStart();
            HalloweenGlobals.CurrentLevelName = levelName;
            HalloweenGlobals.TotalPlayTime = 61;
            HalloweenGlobals.PumpkinsCollected = 2;
            HalloweenGlobals.SaveDevice.Save(HalloweenGlobals.SAVE_CONTAINER_NAME, HalloweenGlobals.SAVE_FILE_NAME, HalloweenGame.HalloweenGame.SaveGame);
        }

        /// <summary>
        /// Runs the test as the full game; only a test's own call leaves the trial
        /// </summary>
        static void FullGame(Action test)
        {
            // Trial mode is restored in finally, so a failing test does not leave later tests
            // running as the full game.
            Guide.SimulateTrialMode = false;
            try { test(); }
            finally { Guide.SimulateTrialMode = true; }
        }

        [Fact]
        public void TheControllerThatPressesStartPlaysAndTheMenuFollows()
        {
            StartAt(new PressStartScreen());
            // SaveDevice is cleared first, so the assertion below shows the Start press created
            // it.
            HalloweenGlobals.SaveDevice = null;
            try
            {
                // The controller that presses Start, here number 2, becomes the game's player
                // index.
                PressButton(2, Buttons.Start);
                Assert.Equal(2, HalloweenGlobals.PlayerIndex);
                Assert.NotNull(HalloweenGlobals.SaveDevice);
                WaitFor<MainMenuScreen>();
            }
            finally
            {
                // PlayerIndex goes back to 0 so later tests start from the first controller.
                HalloweenGlobals.PlayerIndex = 0;
            }
        }

        [Fact]
        public void TheTrialMenuOffersToBuyAndItsSelectionWraps()
        {
            var menu = new MainMenuScreen();
            StartAt(menu);

            // In the trial the second entry is Buy Game; Up from 0 wraps to the last entry, 3, and
            // two Downs from 3 go through 0 to 1.
            Assert.Equal(new[] { "Play Game", "Buy Game", "Credits", "Exit" }, Entries(menu));
            Assert.Equal(0, Selection(menu));
            Press(Keys.Up);
            Assert.Equal(3, Selection(menu));
            Press(Keys.Down);
            Press(Keys.Down);
            Assert.Equal(1, Selection(menu));
        }

        [Fact]
        public void BuyingInTheTrialEndsInTheCantPurchaseBox()
        {
            var menu = new MainMenuScreen();
            StartAt(menu);
            // The Can't Purchase box shows up on standard output, so the console is captured, and
            // restored in finally even if a press throws.
            var output = new StringWriter();
            var standardOutput = Console.Out;
            Console.SetOut(output);
            try
            {
                Press(Keys.Down);
                Press(Keys.Enter);
                Hold(0.2f);
            }
            finally
            {
                Console.SetOut(standardOutput);
            }

            Assert.Contains("Can't Purchase", output.ToString());
            // Once the box has gone its flag is false again, the menu is still on top and the game
            // is still a trial.
            Assert.False((bool)Field(menu, "cannotPurchaseMessageBox"));
            Assert.Same(menu, Top);
            Assert.True(Guide.IsTrialMode);
        }

        [Fact]
        public void PlayingTheTrialStartsItsLevelWithTheStartSpeech()
        {
            StartAt(new MainMenuScreen());
            // Enter picks Play Game; 2.5 s covers the transition into the level.
            Press(Keys.Enter);
            Hold(2.5f);

            Assert.Equal("trial_level_01", LevelOf(Play).CurrentLevel);
            Assert.IsType<SpeechScreen>(Top);
        }

        [Fact]
        public void CreditsFromTheMenuClearThePlayTime()
        {
            HalloweenGlobals.TotalPlayTime = 100;
            StartAt(new MainMenuScreen());
            // Two Downs select Credits; choosing them from the menu zeroes TotalPlayTime, which
            // later decides whether the credits lead to the results.
            Press(Keys.Down);
            Press(Keys.Down);
            Press(Keys.Enter);

            Assert.Equal(0, HalloweenGlobals.TotalPlayTime);
            WaitFor<CreditsScreen>();
        }

        [Fact]
        public void EachSpeechOpensAtItsLevelAndTheLevelWaitsForIt()
        {
            var lines = new List<string[]>();
            foreach (string name in new[] { "level_01", "level_05", "level_10" })
            {
                StartAt(new PlayScreen(name));
                var speech = Assert.IsType<SpeechScreen>(Top);
                lines.Add((string[])Field(speech, "lines"));
                var player = LevelOf(Play).Player;
                float x = player.Position.X;

                // While the opening speech is on top, holding Right does not move the player;
                // after it closes, it does.
                Hold(0.5f, Keys.Right);
                Assert.Equal(x, player.Position.X);
                CloseSpeech();
                Hold(0.5f, Keys.Right);
                Assert.True(player.Position.X > x);
                Assert.IsType<PlayScreen>(Top); // the last Enter went to the speech, not to the pause menu
            }
            // Each of the three levels opens with a different first line.
            Assert.Equal(3, lines.Select(l => l[0]).Distinct().Count());
        }

        [Fact]
        public void PauseResumesResetsTheLevelOrExitsToTheMenu()
        {
            WriteLevel("pause", Room(20), PlayerObject);
            StartAt(new PlayScreen("pause"));
            var level = LevelOf(Play);

            // Enter opens the pause menu, whose first entry, Resume Game, returns to the same
            // GameLevel instance.
            Press(Keys.Enter);
            Assert.IsType<PauseScreen>(Top);
            Press(Keys.Enter); // Resume Game
            Hold(0.1f);
            Assert.Same(level, LevelOf(Play));
            Assert.IsType<PlayScreen>(Top);

            // After some walking, Reset Level, the second entry, builds a new GameLevel within 2.2
            // s with the player back at its start of x 120.
            Hold(0.5f, Keys.Right);
            Press(Keys.Enter);
            Press(Keys.Down);
            Press(Keys.Enter); // Reset Level
            Hold(2.2f);
            Assert.NotSame(level, LevelOf(Play));
            Assert.Equal(120, LevelOf(Play).Player.Position.X);

            // Up from the first entry wraps to Exit Game, which removes the play screen and
            // returns to the main menu.
            Press(Keys.Enter);
            Press(Keys.Up); // Exit Game, the last entry
            Press(Keys.Enter);
            WaitFor<MainMenuScreen>();
            Assert.Empty(Screens.OfType<PlayScreen>());
        }

        [Fact]
        public void AfterTheDeadAnimationTheLevelReloads()
        {
            WriteLevel("reload", Room(20), PlayerObject, Obj("Spikes", "", 300, 600, 80, 40));
            StartAt(new PlayScreen("reload"));
            var level = LevelOf(Play);

            // The spikes fail the level within 4 s; within 2.2 s more the play screen swaps in a
            // fresh, unfailed level with the player back at 120.
            Assert.True(HoldUntil(() => level.LevelFailed, 4, Keys.Right));
            Hold(2.2f);
            Assert.NotSame(level, LevelOf(Play));
            Assert.Equal(120, LevelOf(Play).Player.Position.X);
            Assert.False(LevelOf(Play).LevelFailed);
        }

        [Fact]
        public void CompletingALevelCountsItsPumpkinsAndSavesHalfwayThroughTheTransition()
        {
            File.Delete(SavePath);
            WriteLevel("next", Room(20), PlayerObject);
            // The pumpkin at x 200 to 271 lies between the start at 120 and the door at 360 to
            // 440; NextLevel=next makes the door lead to the level written just before.
            WriteLevel("pumpkin", Room(20), Property("NextLevel=next"), PlayerObject,
                Obj("Pumpkin", "", 200, 540, 71, 81, "Drop=Down"), Obj("Door", "", 360, 500, 80, 120, "Drop=Down"));
            StartAt(new PlayScreen("pumpkin", 30, 1));
            var level = LevelOf(Play);

            // Walking right collects the pumpkin; going back over its spot and on again leaves the
            // count at 1, so it is counted only once.
            Hold(0.6f, Keys.Right);
            Hold(0.3f);
            Assert.Equal(1, level.PumpkinsCollected);
            Hold(0.6f, Keys.Left); // back over where it was
            Hold(0.6f, Keys.Right);
            Hold(0.3f);
            Assert.Equal(1, level.PumpkinsCollected);

            // X at the door adds the level's pumpkin to the game's total, which reads 2 right
            // after the press.
            Press(Keys.X);
            Assert.Equal(2, HalloweenGlobals.PumpkinsCollected);
            // The save is written midway through the transition: absent at 0.8 s, present by 1.2
            // s, with the next level's name on its second line and the pumpkin total on its
            // fourth.
            Hold(0.8f);
            Assert.False(File.Exists(SavePath));
            Hold(0.4f);
            Assert.Equal("next", File.ReadAllLines(SavePath)[1]);
            Assert.Equal("2", File.ReadAllLines(SavePath)[3]);
            // By 2.2 s the play screen runs the next level and the total is unchanged.
            Hold(1);
            Assert.Equal("next", LevelOf(Play).CurrentLevel);
            Assert.Equal(2, HalloweenGlobals.PumpkinsCollected);
        }

        [Fact]
        public void ASavedGameIsOfferedToContinueAndTheResultsDeleteIt()
        {
            FullGame(() =>
            {
                SaveAt("level_05");
                var menu = new MainMenuScreen();
                StartAt(menu);

                // With a save at a full-game level, Continue Game is added and comes selected, at
                // index 1.
                Assert.Equal(new[] { "Play Game", "Continue Game", "Credits", "Exit" }, Entries(menu));
                Assert.Equal(1, Selection(menu));
                // TotalPlayTime is zeroed so that reading 61 afterwards shows it came from the
                // save.
                HalloweenGlobals.TotalPlayTime = 0;
                Press(Keys.Enter);
                Hold(2.5f);
                Assert.Equal("level_05", LevelOf(Play).CurrentLevel);
                Assert.Equal(61, HalloweenGlobals.TotalPlayTime, 0);
                Assert.Equal(2, HalloweenGlobals.PumpkinsCollected);

                // Merely opening the results deletes the save.
                StartAt(new ResultsScreen());
                Assert.False(File.Exists(SavePath));
            });
        }

        [Fact]
        public void ATrialSaveIsNotOfferedToContinue()
        {
            FullGame(() =>
            {
                SaveAt("trial_level_05");
                var menu = new MainMenuScreen();
                StartAt(menu);

                // A save at a trial level is ignored: no Continue entry, and the selection stays
                // on Play Game; the test removes the file itself.
                Assert.Equal(new[] { "Play Game", "Credits", "Exit" }, Entries(menu));
                Assert.Equal(0, Selection(menu));
                File.Delete(SavePath);
            });
        }

        [Fact]
        public void TheResultsShowTheGameAndAllPumpkinsUnlockPumpkinhead()
        {
            FullGame(() =>
            {
                SaveAt("level_10");
                HalloweenGlobals.PumpkinsCollected = HalloweenGlobals.PUMPKINS_POSSIBLE;
                // 3725 s is 3600 + 120 + 5, one hour, two minutes and five seconds; with every
                // pumpkin collected the secrets line reads 5 / 5.
                HalloweenGlobals.TotalPlayTime = 3725; // 1:02:05
                var results = new ResultsScreen();
                StartAt(results);

                Assert.Equal("Secrets found: 5 / 5", Field(results, "secretsString"));
                Assert.Equal("Completion time: 1:02:05", Field(results, "timeString"));
                Assert.Equal("Time code: 012654", Field(results, "codeString"));
                // The results write the completion file and remove the save.
                Assert.True(File.Exists(CompletionPath));
                Assert.False(File.Exists(SavePath));

                // Leaving the results with all pumpkins turns PumpkinHeadMode on; the file and the
                // flag are reset afterwards so later tests start without them.
                Press(Keys.Enter);
                WaitFor<MainMenuScreen>();
                Assert.True(HalloweenGlobals.PumpkinHeadMode);
                File.Delete(CompletionPath);
                HalloweenGlobals.PumpkinHeadMode = false;
            });
        }

        [Fact]
        public void TheCoinEndsTheGameWithTheEndingThenTheCreditsThenTheResults()
        {
            StartAt(new PlayScreen("level_10"));
            CloseSpeech();

            // Holding Right in level_10 reaches the coin within 6 s, which completes the game and
            // shows the ending speech.
            Assert.True(HoldUntil(() => Top is EndingSpeechScreen, 6, Keys.Right));
            Assert.True(LevelOf(Play).GameComplete);
            // Two Enters close the ending; the credits then replace the play screen, and since
            // play time was counted they lead to the results and then the menu.
            Press(Keys.Enter);
            Press(Keys.Enter);
            WaitFor<CreditsScreen>();
            Assert.Empty(Screens.OfType<PlayScreen>());
            Press(Keys.Enter);
            WaitFor<ResultsScreen>();
            Press(Keys.Enter);
            WaitFor<MainMenuScreen>();
        }

        [Fact]
        public void SkippingTheCreditsGoesToTheMenuWithoutAGameAndToTheResultsAfterOne()
        {
            // With TotalPlayTime 0, as when no game was played, skipping the credits leads to the
            // menu; with 100 it leads to the results.
            HalloweenGlobals.TotalPlayTime = 0;
            StartAt(new CreditsScreen());
            Press(Keys.Escape);
            WaitFor<MainMenuScreen>();

            HalloweenGlobals.TotalPlayTime = 100;
            StartAt(new CreditsScreen());
            Press(Keys.Enter);
            WaitFor<ResultsScreen>();
        }

        [Fact]
        public void TheCreditsEndByThemselvesAtTheEndOfTheScroll()
        {
            HalloweenGlobals.TotalPlayTime = 0;
            var credits = new CreditsScreen();
            StartAt(credits);

            float end = (float)Field(credits, "maxPosition");
            // The credits must still be on top when position is 50 short of maxPosition, then end
            // by themselves within 1.5 s more with no key pressed.
            while ((float)Field(credits, "position") < end - 50) // a second before the end
                Frame(0.5f);
            Assert.Same(credits, Top);
            Hold(1.5f);
            WaitFor<MainMenuScreen>();
        }

        [Fact]
        public void ThePurchaseSplashGoesBackToTheMenu()
        {
            StartAt(new PurchaseSplashScreen());
            Press(Keys.Enter);
            WaitFor<MainMenuScreen>();
        }

        [Fact]
        public void TheTrialPlaysFromTheMenuToItsDoorAndEndsOnThePurchaseSplash()
        {
            StartAt(new MainMenuScreen());
            Press(Keys.Enter); // Play Game
            Hold(2.5f);
            CloseSpeech();
            var level = LevelOf(Play);
            var player = level.Player;

            // The trial's route: after the speech, jump at x 680 and 1480, walk past 2730 to the
            // switch, whose X puts out the flame wall, then past 3060 to the door, whose X ends
            // the trial on the purchase splash without failing the level.
            foreach (float step in new[] { 680, 1480 }) // jump each step
            {
                Assert.True(HoldUntil(() => player.Position.X > step, 5, Keys.Right));
                Hold(0.45f, Keys.Right, Keys.Z);
            }
            Assert.True(HoldUntil(() => player.Position.X > 2730, 5, Keys.Right));
            Hold(0.3f);
            Press(Keys.X); // the switch
            Assert.False(ActorsOf<FlameWall>(level).Single().Enabled);
            Assert.True(HoldUntil(() => player.Position.X > 3060, 5, Keys.Right));
            Hold(0.3f);
            Press(Keys.X); // the door

            WaitFor<PurchaseSplashScreen>();
            Assert.False(level.LevelFailed);
            Press(Keys.Enter);
            WaitFor<MainMenuScreen>();
        }

        [Fact]
        public void TheSafeAreaArgumentAddsTheOverlay()
        {
            // The test game runs with -safearea among its arguments, and that adds exactly one
            // SafeAreaComponent.
            Assert.Contains("-safearea", Instance.ProgramArguments);
            Assert.Single(Instance.Components.OfType<SafeAreaComponent>());
        }
    }
}
