/*
 * Checks how GameLevel builds a level from a TMX map and how the player moves through it: tile
 * reading, gravity, walking, jumping, wall collisions, falling out of the map, death timing, the
 * player's pieces and the camera. Most tests build a generated room with Room, 40-pixel tiles and
 * 18 rows high, while the shipped levels are loaded by name through the test game's content. The
 * player's position is its centre and the map's y grows downward, so a higher jump gives a smaller
 * Y.
 */
using System.Linq;
using HalloweenGame;
using HalloweenGame.Actors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static BluebonesCurse.Tests.TestGame;

namespace BluebonesCurse.Tests
{
    /// <summary>
    /// Levels as GameLevel reads them from TMX, the player's moves and the camera
    /// </summary>
    public class LevelTests
    {
        [Fact]
        public void ALevelIsBuiltFromItsTmx()
        {
            var level = Level("tmx", Room(20), Property("Gravity=0.5"), PlayerObject,
                Obj("MovingPlatform", "lift", 400, 200, 120, 40, "Direction=Up", "Speed=12.5"));

            Assert.Equal(20, level.Map.Width);
            Assert.Equal(18, level.Map.Height);
            // The map property Gravity=0.5 comes out of the level as 0.5 × 3600 = 1800.
            Assert.Equal(0.5f * 3600, level.Gravity);
            Assert.Null(level.NextLevel); // an absent property
            // Room(20) puts ground in rows 16 and 17: tile 3,16 uses the tileset's first 40 × 40
            // cell, and the row above is empty, null in the layer.
            Assert.True(level.IsTileBlocked(0, 17));
            Assert.False(level.IsTileBlocked(5, 5));
            var ground = (TiledLib.TileLayer)level.Map.GetLayer("Ground");
            Assert.Equal(new Rectangle(0, 0, 40, 40), ground.Tiles[3, 16].Source);
            Assert.Null(ground.Tiles[3, 15]);
            var lift = level.ActionLayer.GetObject("lift");
            Assert.Equal(new Rectangle(400, 200, 120, 40), lift.Bounds);
            // Properties are kept as raw strings; the float cast parses 12.5, and a name the
            // object lacks gives null rather than throwing.
            Assert.Equal(12.5f, (float)lift.Properties["Speed"]);
            Assert.Null(lift.Properties["Stop"]);
            // The lift actor sits at the centre of its object bounds, (400 + 60, 200 + 20).
            Assert.Equal(new Vector2(460, 220), ActorsOf<MovingPlatform>(level).Single().Position);
            // 582.5 is the floor top at 16 × 40 = 640 less 57.5, the height at which the player's
            // centre rests above a surface.
            Assert.Equal(new Vector2(120, 582.5f), level.Player.Position); // dropped onto the floor
        }

        [Theory]
        [InlineData("trial_level_01", "end_of_trial")]
        [InlineData("level_01", "level_05")]
        [InlineData("level_05", "level_10")]
        [InlineData("level_10", null)]
        public void EachShippedLevelLoadsWithItsActors(string name, string next)
        {
            var level = Run(() => new GameLevel(name, TestGame.Instance.Content));

            Assert.NotNull(level.Player);
            Assert.Equal(next, level.NextLevel);
            // Only level_10 ends on a coin, and a level has a door exactly when it names a next
            // level; the trial level must hold one of every actor kind.
            Assert.Equal(name == "level_10", ActorsOf<Coin>(level).Any());
            Assert.Equal(next != null, ActorsOf<Door>(level).Any());
            if (name == "trial_level_01")
            {
                foreach (var type in new[] { typeof(Spider), typeof(Bat), typeof(BatRegion), typeof(MovingPlatform), typeof(Switch),
                    typeof(FlameWall), typeof(Spikes), typeof(Pumpkin), typeof(TriggerRegion) })
                    Assert.Contains(level.Actors, a => a.GetType() == type);
            }
        }

        [Fact]
        public void TheFullGameHoldsEveryPumpkinInLevelsThatEndThroughADoor()
        {
            // PlayScreen counts a level's pumpkins only when the level is left through its door
            int pumpkins = new[] { "level_01", "level_05", "level_10" }
                .Select(name => Run(() => new GameLevel(name, TestGame.Instance.Content)))
                .Where(level => level.NextLevel != null).Sum(level => ActorsOf<Pumpkin>(level).Count());
            // level_10 names no next level, so only level_01 and level_05 add to the sum that must
            // equal PUMPKINS_POSSIBLE.
            Assert.Equal(HalloweenGlobals.PUMPKINS_POSSIBLE, pumpkins);
        }

        [Fact]
        public void TheTrialsLiftStartsAtItsTriggerAndItsSpiderIsAJumpAway()
        {
            var level = Run(() => new GameLevel("trial_level_01", TestGame.Instance.Content));
            var lift = ActorsOf<MovingPlatform>(level).Single(p => p.Name == "lift");
            var spider = ActorsOf<Spider>(level).Single();

            // The player walks past x 700, jumps onto block A, then waits there until the lift's
            // MoveThisFrame turns rightward, showing the trigger has fired.
            StepUntil(level, () => level.Player.Position.X > 700, 3, Keys.Right);
            Step(level, 0.2f, Keys.Right, Keys.Z); // onto block A
            Assert.True(StepUntil(level, () => lift.MoveThisFrame.X > 0, 3, Keys.Right));
            // touching is half the summed sizes: the centre distance at which the player's box and
            // the spider's just meet.
            var touching = (level.Player.Dimensions + spider.Dimensions) / 2;

            Assert.True(StepUntil(level, () => Field(level.Player, "currentState") as string == "dead", 1, Keys.Right, Keys.Z));
            // on the spider, which has crawled a step on since
            var apart = level.Player.Position - spider.Position;
            // The centres must lie within touching on Y, and within 5 more on X because the spider
            // keeps crawling.
            Assert.InRange(System.Math.Abs(apart.X), 0, touching.X + 5);
            Assert.InRange(System.Math.Abs(apart.Y), 0, touching.Y);
        }

        [Fact]
        public void WalkingSpeedsUpToItsMaximumAndStopsWhenLetGo()
        {
            var level = Level("walk", Room(40), PlayerObject);

            // Half a second of Right reaches the top speed of 420; the distance from x 120 lies
            // between 0.4 s and 0.5 s at that speed, 168 to 210, so speeding up costs at most a
            // tenth of a second's travel.
            Step(level, 0.5f, Keys.Right);
            Assert.Equal(420, level.Player.Velocity.X);
            Assert.InRange(level.Player.Position.X, 120 + 420 * 0.4f, 120 + 420 * 0.5f);

            // One frame after Right is let go the speed is between 1 and 419, slowed but not
            // stopped; 0.2 s later it is 0.
            Step(level, FRAME);
            Assert.InRange(level.Player.Velocity.X, 1, 419);
            Step(level, 0.2f);
            Assert.Equal(0, level.Player.Velocity.X);
        }

        [Fact]
        public void AJumpRisesAndFallsBackToTheFloor()
        {
            var level = Level("jump", Room(20), PlayerObject);
            // The 0.2 s lets the player settle on the floor before the jump.
            Step(level, 0.2f);

            // top keeps the smallest centre Y, the jump's peak, over 45 frames with Z held
            // throughout.
            float top = level.Player.Position.Y;
            Run(() =>
            {
                for (int i = 0; i < 45; i++)
                {
                    Step(level, FRAME, Keys.Z);
                    top = System.Math.Min(top, level.Player.Position.Y);
                }
            });

            Assert.InRange(582.5f - top, 200, 240); // about v² / 2g = 1080² / 5040
            // By the end of those frames the player is back on the floor and at rest.
            Assert.Equal(582.5f, level.Player.Position.Y);
            Assert.Equal(0, level.Player.Velocity.Y);
        }

        [Fact]
        public void ALetGoJumpStopsRisingEarly()
        {
            var level = Level("shortjump", Room(20), PlayerObject);
            Step(level, 0.2f);

            // Z is held for two frames only; 0.2 s later the rise has stopped 40 to 120 above the
            // floor, against about 231 for a held jump, and the vertical speed is zero or
            // downward.
            Step(level, 2 * FRAME, Keys.Z);
            Step(level, 0.2f);

            Assert.InRange(582.5f - level.Player.Position.Y, 40, 120);
            Assert.True(level.Player.Velocity.Y >= 0);
        }

        [Fact]
        public void TilesStopThePlayerAtWalls()
        {
            var level = Level("walls", Room(10), PlayerObject);

            // Room(10) is 400 wide with blocked edge columns: the centre stops at 40 + 12.5 on the
            // left, 12.5 being half the player's width, and at 360 - 12.5 on the right.
            Step(level, 1, Keys.Left);
            Assert.Equal(40 + 12.5f, level.Player.Position.X, 2);
            Step(level, 2, Keys.Right);
            Assert.Equal(360 - 12.5f, level.Player.Position.X, 2);
            Assert.Equal(582.5f, level.Player.Position.Y);

            // A step past two blocked columns in a row stops at the face of the nearer one
            var columns = Level("columns", Room(10).Select(r => r.Substring(0, 4) + "##" + r.Substring(6)).ToArray(), PlayerObject);
            Vector2 adjusted;
            // FindCollision returns the side hit and puts the shortened move in adjusted: a box 25
            // wide at x 80 has its right edge at 92.5, columns 4 and 5 span 160 to 240, so the
            // move of 200 is cut to 160 - 92.5 = 67.5 at column 4's face.
            Assert.Equal(Direction.Right, columns.FindCollision(new Vector2(80, 300), new Vector2(25, 100), new Vector2(200, 0), out adjusted));
            Assert.Equal(160 - 92.5f, adjusted.X, 3);
            // Going left from 320 the left edge is at 307.5, so the move of -200 is cut to 240 -
            // 307.5 = -67.5 at column 5's face.
            Assert.Equal(Direction.Left, columns.FindCollision(new Vector2(320, 300), new Vector2(25, 100), new Vector2(-200, 0), out adjusted));
            Assert.Equal(240 - 307.5f, adjusted.X, 3);
        }

        [Fact]
        public void FallingBelowTheMapKillsThePlayer()
        {
            // In this room walking right ends below the map's bottom at 18 × 40 = 720, which fails
            // the level.
            var level = Level("hole", Room(20, 6, 8), PlayerObject);

            Assert.True(StepUntil(level, () => level.LevelFailed, 3, Keys.Right));
            Assert.True(level.Player.Position.Y > 720);
        }

        [Fact]
        public void TheDeadAnimationPlaysOutBeforeThePlayerIsDead()
        {
            var level = Level("spikes", Room(20), PlayerObject, Obj("Spikes", "", 300, 600, 80, 40));

            // currentState turns to dead first; LevelFailed is still false 1.5 s later and turns
            // true within one more second.
            Assert.True(StepUntil(level, () => Field(level.Player, "currentState") as string == "dead", 2, Keys.Right));
            Step(level, 1.5f);
            Assert.False(level.LevelFailed); // the animation runs a second, then the fade
            Assert.True(StepUntil(level, () => level.LevelFailed, 1));
        }

        [Fact]
        public void ThePiecesStartAtTheNamedBones()
        {
            var level = Level("pieces", Room(20), PlayerObject);

            // Enable lays out the pieces, read here through the private parts array and each
            // part's Name and Position by reflection.
            Run(() => level.Player.Pieces.Enable());

            var parts = (System.Array)Field(level.Player.Pieces, "parts");
            var positions = parts.Cast<object>().ToDictionary(
                p => (string)p.GetType().GetProperty("Name").GetValue(p),
                p => (Vector2)p.GetType().GetProperty("Position").GetValue(p));
            // where the idle animation holds those bones when it starts
            Assert.Equal(new Vector2(200, -900), positions["head"]);
            Assert.Equal(new Vector2(200, -350), positions["body"]);
            Assert.Equal(new Vector2(270, 1150), positions["front_foot"]);
            Assert.Equal(new Vector2(30, 160), positions["back_hand"]);
            // All 14 parts start at different positions.
            Assert.Equal(14, positions.Values.Distinct().Count());
        }

        [Fact]
        public void TheCameraFollowsThePlayerAndStaysInsideTheMap()
        {
            // Room(80) is 3200 wide; at the start the camera is pinned to the map's top-left
            // corner.
            var level = Level("camera", Room(80), PlayerObject);
            Assert.Equal(Vector2.Zero, level.Camera.TopLeft);

            Step(level, 4, Keys.Right);
            // After 4 s of walking the camera's Position lies at most 150 behind the player's X,
            // and its top stays at 0.
            Assert.InRange(level.Camera.Position.X, level.Player.Position.X - 150, level.Player.Position.X);
            Assert.Equal(0, level.Camera.TopLeft.Y);

            Step(level, 5, Keys.Right);
            // At the map's end the camera stops following, with its bottom-right on the map's
            // corner, 80 × 40 = 3200 by 18 × 40 = 720.
            Assert.Equal(80 * 40, level.Camera.BottomRight.X);
            Assert.Equal(720, level.Camera.BottomRight.Y);
        }
    }
}
