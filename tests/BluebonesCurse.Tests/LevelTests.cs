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
            Assert.Equal(0.5f * 3600, level.Gravity);
            Assert.Null(level.NextLevel); // an absent property
            Assert.True(level.IsTileBlocked(0, 17));
            Assert.False(level.IsTileBlocked(5, 5));
            var ground = (TiledLib.TileLayer)level.Map.GetLayer("Ground");
            Assert.Equal(new Rectangle(0, 0, 40, 40), ground.Tiles[3, 16].Source);
            Assert.Null(ground.Tiles[3, 15]);
            var lift = level.ActionLayer.GetObject("lift");
            Assert.Equal(new Rectangle(400, 200, 120, 40), lift.Bounds);
            Assert.Equal(12.5f, (float)lift.Properties["Speed"]);
            Assert.Null(lift.Properties["Stop"]);
            Assert.Equal(new Vector2(460, 220), ActorsOf<MovingPlatform>(level).Single().Position);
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
        public void TheFullGameHoldsEveryPumpkin()
        {
            int pumpkins = new[] { "level_01", "level_05", "level_10" }
                .Sum(name => ActorsOf<Pumpkin>(Run(() => new GameLevel(name, TestGame.Instance.Content))).Count());
            Assert.Equal(HalloweenGlobals.PUMPKINS_POSSIBLE, pumpkins);
        }

        [Fact]
        public void WalkingSpeedsUpToItsMaximumAndStopsWhenLetGo()
        {
            var level = Level("walk", Room(40), PlayerObject);

            Step(level, 0.5f, Keys.Right);
            Assert.Equal(420, level.Player.Velocity.X);
            Assert.InRange(level.Player.Position.X, 120 + 420 * 0.4f, 120 + 420 * 0.5f);

            Step(level, FRAME);
            Assert.InRange(level.Player.Velocity.X, 1, 419);
            Step(level, 0.2f);
            Assert.Equal(0, level.Player.Velocity.X);
        }

        [Fact]
        public void AJumpRisesAndFallsBackToTheFloor()
        {
            var level = Level("jump", Room(20), PlayerObject);
            Step(level, 0.2f);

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
            Assert.Equal(582.5f, level.Player.Position.Y);
            Assert.Equal(0, level.Player.Velocity.Y);
        }

        [Fact]
        public void ALetGoJumpStopsRisingEarly()
        {
            var level = Level("shortjump", Room(20), PlayerObject);
            Step(level, 0.2f);

            Step(level, 2 * FRAME, Keys.Z);
            Step(level, 0.2f);

            Assert.InRange(582.5f - level.Player.Position.Y, 40, 120);
            Assert.True(level.Player.Velocity.Y >= 0);
        }

        [Fact]
        public void TilesStopThePlayerAtWalls()
        {
            var level = Level("walls", Room(10), PlayerObject);

            Step(level, 1, Keys.Left);
            Assert.Equal(40 + 12.5f, level.Player.Position.X, 2);
            Step(level, 2, Keys.Right);
            Assert.Equal(360 - 12.5f, level.Player.Position.X, 2);
            Assert.Equal(582.5f, level.Player.Position.Y);
        }

        [Fact]
        public void FallingBelowTheMapKillsThePlayer()
        {
            var level = Level("hole", Room(20, 6, 8), PlayerObject);

            Assert.True(StepUntil(level, () => level.LevelFailed, 3, Keys.Right));
            Assert.True(level.Player.Position.Y > 720);
        }

        [Fact]
        public void TheDeadAnimationPlaysOutBeforeThePlayerIsDead()
        {
            var level = Level("spikes", Room(20), PlayerObject, Obj("Spikes", "", 300, 600, 80, 40));

            Assert.True(StepUntil(level, () => Field(level.Player, "currentState") as string == "dead", 2, Keys.Right));
            Step(level, 1.5f);
            Assert.False(level.LevelFailed); // the animation runs a second, then the fade
            Assert.True(StepUntil(level, () => level.LevelFailed, 1));
        }

        [Fact]
        public void ThePiecesStartAtTheNamedBones()
        {
            var level = Level("pieces", Room(20), PlayerObject);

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
            Assert.Equal(14, positions.Values.Distinct().Count());
        }

        [Fact]
        public void TheCameraFollowsThePlayerAndStaysInsideTheMap()
        {
            var level = Level("camera", Room(80), PlayerObject);
            Assert.Equal(Vector2.Zero, level.Camera.TopLeft);

            Step(level, 4, Keys.Right);
            Assert.InRange(level.Camera.Position.X, level.Player.Position.X - 150, level.Player.Position.X);
            Assert.Equal(0, level.Camera.TopLeft.Y);

            Step(level, 5, Keys.Right);
            Assert.Equal(80 * 40, level.Camera.BottomRight.X);
            Assert.Equal(720, level.Camera.BottomRight.Y);
        }
    }
}
