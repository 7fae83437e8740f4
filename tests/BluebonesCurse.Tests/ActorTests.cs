/*
 * Exercises each kind of actor inside small generated levels. A test builds a level from Room rows
 * and Obj entries, finds its actors by type with ActorsOf, and advances the game with Step, or
 * with StepUntil while it waits for a condition, holding the named keys. Actor positions in the
 * assertions are centres: a platform at x 400 with width 120 sits at 460. Death is read from the
 * player's currentState field, since LevelFailed only turns true after the dead animation has
 * played.
 */
using System.Linq;
using HalloweenGame;
using HalloweenGame.Actors;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static BluebonesCurse.Tests.TestGame;

namespace BluebonesCurse.Tests
{
    /// <summary>
    /// The actors of a level, with the player among them
    /// </summary>
    public class ActorTests
    {
        /// <summary>
        /// A switch under the player's start, on the floor
        /// </summary>
        static string SwitchAtStart(params string[] properties)
        {
            // The switch spans x 80 to 160, so its centre of 120 is under the player's start, and
            // its bottom at 560 + 80 = 640 meets the floor top; Drop=Down is appended after
            // whatever properties the caller passes.
            return Obj("Switch", "switch", 80, 560, 80, 80, properties.Concat(new[] { "Drop=Down" }).ToArray());
        }

        /// <summary>
        /// The player stands a moment, then presses X once
        /// </summary>
        static void Interact(GameLevel level)
        {
            // The 0.2 s wait lets the player settle on the floor, then X is held for a single
            // frame and released for the next, so each call gives one press.
            Step(level, 0.2f);
            Step(level, FRAME, Keys.X);
            Step(level, FRAME);
        }

        static bool Killed(GameLevel level)
        {
            // The field is private and read by name; it becomes "dead" at the moment of death, a
            // while before the level reports LevelFailed.
            return Field(level.Player, "currentState") as string == "dead";
        }

        [Fact]
        public void SpikesKillThePlayer()
        {
            // The spikes span x 300 to 380 with their bottom on the floor at 640, right in the
            // player's path; LevelFailed then follows within 3 more seconds, after the dead
            // animation.
            var level = Level("spikes_kill", Room(20), PlayerObject, Obj("Spikes", "", 300, 600, 80, 40));

            Assert.True(StepUntil(level, () => Killed(level), 2, Keys.Right));
            Assert.True(StepUntil(level, () => level.LevelFailed, 3));
        }

        [Fact]
        public void ALitFlameWallKillsThePlayer()
        {
            // The wall covers x 300 to 340 and y 400 to 640, the player's full height on the
            // floor, and with no properties it starts lit.
            var level = Level("flames_kill", Room(20), PlayerObject, Obj("FlameWall", "flames", 300, 400, 40, 240));

            Assert.True(StepUntil(level, () => Killed(level), 2, Keys.Right));
        }

        [Fact]
        public void ASwitchPutsOutAFlameWallAndStartsAPlatform()
        {
            // The switch names two targets through Target and Target2; NotMoving=true keeps the
            // lift still until the switch starts it.
            var level = Level("switch", Room(20), PlayerObject, SwitchAtStart("Target=flames", "Target2=lift"),
                Obj("FlameWall", "flames", 300, 400, 40, 240),
                Obj("MovingPlatform", "lift", 500, 200, 120, 40, "Direction=Up", "Speed=50", "NotMoving=true"));
            var lift = ActorsOf<MovingPlatform>(level).Single();
            var flames = ActorsOf<FlameWall>(level).Single();

            Interact(level);
            Assert.True(ActorsOf<Switch>(level).Single().On);
            Assert.False(flames.Enabled);
            // With Direction=Up and Speed=50 the lift's centre rises 50 in one second, compared to
            // whole units.
            float y = lift.Position.Y;
            Step(level, 1);
            Assert.Equal(y - 50, lift.Position.Y, 0);

            // The player must survive a second of walking right and pass x 340, the right edge of
            // the wall (300 + 40).
            Assert.False(StepUntil(level, () => Killed(level), 1, Keys.Right)); // through where the flames were
            Assert.True(level.Player.Position.X > 340);

            Step(level, 1, Keys.Left); // back on the switch
            Interact(level);
            // The second press relights the flames and halts the lift, whose Y then stays exactly
            // where it was.
            Assert.True(flames.Enabled);
            y = lift.Position.Y;
            Step(level, 1);
            Assert.Equal(y, lift.Position.Y);
        }

        [Theory]
        [InlineData("ResetOff=1", false)]
        [InlineData("ResetOn=1", true)]
        public void ASwitchWithAResetTimerSwitchesBack(string reset, bool startsOn)
        {
            // On=true makes the switch start on, so the press turns it off; the reset value of 1
            // means the switch keeps its new state at 0.7 s and is back by 1.2 s in all.
            var properties = startsOn ? new[] { "Target=flames", reset, "On=true" } : new[] { "Target=flames", reset };
            var level = Level("reset_" + startsOn, Room(20), PlayerObject, SwitchAtStart(properties),
                Obj("FlameWall", "flames", 600, 400, 40, 240));
            var flameSwitch = ActorsOf<Switch>(level).Single();
            var flames = ActorsOf<FlameWall>(level).Single();

            Interact(level);
            // In both rows the press puts the flames out whichever way On goes, and the reset
            // lights them again.
            Assert.Equal(!startsOn, flameSwitch.On);
            Assert.False(flames.Enabled);
            Step(level, 0.7f);
            Assert.Equal(!startsOn, flameSwitch.On);
            Step(level, 0.5f);
            Assert.Equal(startsOn, flameSwitch.On);
            Assert.True(flames.Enabled);
        }

        [Fact]
        public void ATriggerRegionFiresItsTargetOnce()
        {
            // The region covers x 300 to 340 at the player's height, so walking right and then
            // left crosses it twice.
            var level = Level("trigger", Room(20), PlayerObject, Obj("TriggerRegion", "", 300, 400, 40, 240, "Target=lift"),
                Obj("MovingPlatform", "lift", 500, 200, 120, 40, "Direction=Up", "Speed=50", "NotMoving=true"));
            var lift = ActorsOf<MovingPlatform>(level).Single();
            var region = ActorsOf<TriggerRegion>(level).Single();

            Step(level, 1, Keys.Right); // through the region and back again
            Step(level, 1, Keys.Left);

            // After two crossings the region has disabled itself, while the lift it started once
            // keeps rising 50 per second.
            Assert.False(region.Enabled);
            float y = lift.Position.Y;
            Step(level, 1);
            Assert.Equal(y - 50, lift.Position.Y, 0);
        }

        [Fact]
        public void InteractingAtTheDoorCompletesTheLevel()
        {
            // The door spans x 80 to 160 over the start, so the player stands in front of it at
            // once; standing alone does not complete the level, only the X press does.
            var level = Level("door", Room(20), PlayerObject, Obj("Door", "door", 80, 500, 80, 120, "Drop=Down"));

            Step(level, 0.2f);
            Assert.False(level.LevelComplete);
            Interact(level);
            Assert.True(level.LevelComplete);
        }

        [Fact]
        public void APlatformRunsBetweenStartAndStopAndBack()
        {
            // The platform's own bounds equal a's, so it starts centred at (460, 220) and runs
            // toward b, whose centre is 600 + 60 = 660 on x.
            var level = Level("platform", Room(30), PlayerObject,
                Obj("MovingPlatform", "p", 400, 200, 120, 40, "Start=a", "Stop=b", "Speed=200"),
                Obj("", "a", 400, 200, 120, 40), Obj("", "b", 600, 200, 120, 40));
            var platform = ActorsOf<MovingPlatform>(level).Single();

            // furthest keeps the largest centre X over 40 frames; it must reach exactly 660, b's
            // centre, and not overshoot.
            float furthest = 0;
            Run(() =>
            {
                for (int i = 0; i < 40; i++)
                {
                    Step(level, FRAME);
                    furthest = System.Math.Max(furthest, platform.Position.X);
                }
            });
            Assert.Equal(660, furthest, 0);
            // The platform then turns back toward a's centre of 460, passing below 470 within a
            // second, while Y stays at 200 + 40 / 2.
            Assert.True(StepUntil(level, () => platform.Position.X < 470, 1));
            Assert.Equal(220, platform.Position.Y);
        }

        [Fact]
        public void AWaitingPlatformStartsWhenStoodOnAndCarriesThePlayerUpToItsStop()
        {
            // The player falls from y 300 onto the platform at 480; Wait=true holds the platform
            // until it is stood on and AutoStop=true keeps it at its Stop.
            var level = Level("elevator", Room(20), Obj("Player", "player", 420, 300, 40, 40),
                Obj("MovingPlatform", "p", 380, 480, 120, 40, "Stop=top", "Wait=true", "AutoStop=true", "Speed=100"),
                Obj("", "top", 380, 280, 120, 40));
            var platform = ActorsOf<MovingPlatform>(level).Single();

            // The platform's centre starts at 480 + 20 = 500, so any Y below that means it has
            // begun to rise.
            Assert.True(StepUntil(level, () => platform.Position.Y < 500, 1)); // the player lands on it
            Step(level, 3);

            // It ends at top's centre, 280 + 20 = 300, with the player on its upper face at 280
            // and its centre 57.5 above, the same offset as on the floor, where 640 - 57.5 =
            // 582.5.
            Assert.Equal(300, platform.Position.Y);
            Assert.Equal(280 - 57.5f, level.Player.Position.Y, 0);
            Step(level, 1);
            Assert.Equal(300, platform.Position.Y);
        }

        [Fact]
        public void AMovingPlatformCarriesThePlayerAlong()
        {
            var level = Level("carry", Room(30), Obj("Player", "player", 420, 400, 40, 40),
                Obj("MovingPlatform", "p", 380, 520, 120, 40, "Start=a", "Stop=b", "Speed=100"),
                Obj("", "a", 380, 520, 120, 40), Obj("", "b", 780, 520, 120, 40));

            Step(level, 0.5f); // landed
            // Once landed, the player gains the platform's 100 per second on X over one second
            // with no key held.
            float x = level.Player.Position.X;
            Step(level, 1);
            Assert.Equal(x + 100, level.Player.Position.X, 0);
        }

        [Fact]
        public void ASpiderPatrolsAndPausesAtItsEnds()
        {
            var level = Level("spider", Room(30), PlayerObject,
                Obj("Spider", "", 600, 598, 70, 42, "MaxLeftOffset=50", "MaxRightOffset=50"));
            var spider = ActorsOf<Spider>(level).Single();

            // The spider's centre starts at 600 + 70 / 2 = 635 and walks right to 635 + 50 = 685
            // within the first second.
            Step(level, 1);
            Assert.Equal(685, spider.Position.X);
            // It then holds at 685 for more than 2.5 s, and a second later lies between its left
            // end, 635 - 50 = 585, and just short of 685.
            Step(level, 2.5f);
            Assert.Equal(685, spider.Position.X); // pausing
            Step(level, 1);
            Assert.InRange(spider.Position.X, 585, 684); // walking back
        }

        [Fact]
        public void ABatFliesAndKillsThePlayer()
        {
            var level = Level("bat", Room(30), PlayerObject, Obj("Bat", "", 600, 580, 40, 40, "Start=700", "Stop=50"));
            var bat = ActorsOf<Bat>(level).Single();

            // The bat's centre starts at 600 + 20 = 620 and is at 500 after one second, flying
            // left toward the player at x 120, whom it reaches within 3 more seconds.
            Step(level, 1);
            Assert.Equal(500, bat.Position.X, 0);
            Assert.True(StepUntil(level, () => Killed(level), 3));
        }

        [Fact]
        public void ABatRegionSendsBatsWhileThePlayerIsInIt()
        {
            // The region spans x 40 to 440 and the whole height, around the player's start;
            // MaxBats=2 makes two bats up front, none enabled until sent.
            var level = Level("batregion", Room(90), PlayerObject,
                Obj("BatRegion", "", 40, 0, 400, 640, "StartY=200", "MaxBats=2", "MinDelay=0.5", "MaxDelay=0.5"));
            var bats = ActorsOf<Bat>(level).ToList();
            Assert.Equal(2, bats.Count);
            Assert.DoesNotContain(bats, b => b.Enabled);

            // With MinDelay and MaxDelay both 0.5, both bats are out by 0.6 s.
            Step(level, 0.6f);
            Assert.Equal(2, bats.Count(b => b.Enabled));

            // Room(90) is 90 × 40 = 3600 wide, so nine seconds of walking right take the player
            // out of the region, and no bat is sent again afterwards.
            Step(level, 9, Keys.Right); // out of the region and on, while the bats fly across and off
            Assert.DoesNotContain(bats, b => b.Enabled);
            Step(level, 2, Keys.Right);
            Assert.DoesNotContain(bats, b => b.Enabled);
        }
    }
}
