using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using HalloweenGame;
using HalloweenGame.Actors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BluebonesCurse.Tests
{
    /// <summary>
    /// The one HalloweenGame of the test run (with the safe-area overlay), started with RunOneFrame on a thread of
    /// its own (its GL context lives there). Tests run their steps on that thread and put their input into the InputManager's states.
    /// </summary>
    public static class TestGame
    {
        /// <summary>
        /// The length of one level step in StepUntil and of each Press frame.
        /// </summary>
        public const float FRAME = 1 / 30f;

        /// <summary>
        /// The frame time of a screen that the tests hold on (drawn in software here, so fewer frames)
        /// </summary>
        public const float SCREEN_FRAME = 1 / 15f;

        /// <summary>
        /// First in, first out: every action runs on gameThread in the order it was added.
        /// </summary>
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static TimeSpan total;
        static Thread gameThread;

        public static global::HalloweenGame.HalloweenGame Instance { get; private set; }

        /// <summary>
        /// Where the save device keeps its files in this run
        /// </summary>
        public static string SaveFolder { get; private set; }

        static TestGame()
        {
            // A data folder for this process. XDG_DATA_HOME points there before the game is built,
            // so the save device keeps its files under it.
            string data = Path.Combine(Path.GetTempPath(), "bluebones-tests-" + Environment.ProcessId);
            SaveFolder = Path.Combine(data, HalloweenGlobals.SAVE_CONTAINER_NAME);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);

            // (a static member touched on the game's thread would wait for this constructor)
            var queue = work;
            var thread = new Thread(() =>
            {
                foreach (Action action in queue.GetConsumingEnumerable())
                    action();
            });
            // The consuming loop never ends, so a background thread lets the process exit when the
            // tests are done.
            thread.IsBackground = true;
            thread.Start();
            gameThread = thread;
            var game = new global::HalloweenGame.HalloweenGame[1];
            queue.Add(() => { game[0] = new global::HalloweenGame.HalloweenGame(new[] { "-safearea" }); });
            queue.Add(() => game[0].RunOneFrame());
            // Run waits behind the two queued actions, so Instance is set only after the first
            // frame has run.
            Instance = Run(() => game[0]);
        }

        /// <summary>
        /// Runs the action on the game's thread
        /// </summary>
        public static void Run(Action action)
        {
            // Already on the game thread, as with a Run inside a Run. Queuing would wait on the
            // very thread that is busy waiting, so the action runs in place.
            if (Thread.CurrentThread == gameThread)
            {
                action();
                return;
            }
            // The exception is caught on the game thread so that thread keeps serving, and it is
            // rethrown here with its original stack trace.
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    // Set in every case, so the caller never waits forever after a failure.
                    done.Set();
                });
                done.Wait();
            }
            error?.Throw();
        }

        public static T Run<T>(Func<T> func)
        {
            T result = default(T);
            Run(() => { result = func(); });
            return result;
        }

        /// <summary>
        /// Moves the InputManager's states on: these keys are now held (and the pad's buttons on one controller)
        /// </summary>
        static void Input(Keys[] keys, int padIndex = -1, Buttons pad = 0)
        {
            // States are written straight into the InputManager's arrays rather than read from
            // devices.
            var input = Instance.InputManager;
            var keyboard = (KeyboardState[])Field(input, "currentKeyboardStates");
            var previousKeyboard = (KeyboardState[])Field(input, "previousKeyboardStates");
            var pads = (GamePadState[])Field(input, "currentGamePadStates");
            var previousPads = (GamePadState[])Field(input, "previousGamePadStates");
            for (int i = 0; i < 4; i++)
            {
                // Previous takes the old current first, so a key given in two calls in a row reads
                // as held, not pressed anew.
                previousKeyboard[i] = keyboard[i];
                // All four slots get the same keys. Pad buttons go only to padIndex, and -1 gives
                // no slot any.
                keyboard[i] = new KeyboardState(keys);
                previousPads[i] = pads[i];
                pads[i] = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(),
                    new GamePadButtons(i == padIndex ? pad : 0), new GamePadDPad());
            }
        }

        /// <summary>
        /// One frame as NinjaGame runs it (audio, input, screens, draw and present) with these keys held
        /// </summary>
        public static void Frame(float seconds, params Keys[] keys)
        {
            Run(() => GameFrame(seconds, keys));
        }

        static void GameFrame(float seconds, Keys[] keys, int padIndex = -1, Buttons pad = 0)
        {
            Input(keys, padIndex, pad);
            var elapsed = TimeSpan.FromSeconds(seconds);
            // The total runs on across all tests, so GameTime never goes back.
            total += elapsed;
            var gameTime = new GameTime(total, elapsed);
            Instance.AudioManager.Update(seconds);
            Instance.ScreenManager.Update(gameTime);
            Instance.GraphicsDevice.Clear(Color.Black);
            Instance.ScreenManager.Draw(gameTime);
            Instance.GraphicsDevice.Present();
        }

        /// <summary>
        /// Frames for the given time with these keys held
        /// </summary>
        public static void Hold(float seconds, params Keys[] keys)
        {
            HoldUntil(() => false, seconds, keys);
        }

        /// <summary>
        /// Frames with these keys held until the condition holds, for at most the given time
        /// </summary>
        public static bool HoldUntil(Func<bool> condition, float seconds, params Keys[] keys)
        {
            return Run(() =>
            {
                // The condition is checked before each frame, so one that is already true runs no
                // frame. At SCREEN_FRAME per frame, Hold(1.1f) runs 17 frames.
                for (float t = 0; t < seconds && !condition(); t += SCREEN_FRAME)
                    GameFrame(SCREEN_FRAME, keys);
                // Checked once more, so the result covers the last frame.
                return condition();
            });
        }

        /// <summary>
        /// A key pressed for one frame and let go
        /// </summary>
        public static void Press(Keys key)
        {
            Frame(FRAME, key);
            // The empty frame lets the key go, so the next Press counts as a new press.
            Frame(FRAME);
        }

        /// <summary>
        /// A button pressed on one controller for one frame and let go
        /// </summary>
        public static void PressButton(int padIndex, Buttons button)
        {
            // Frame takes only keys, so the pad frame goes through GameFrame directly.
            Run(() => GameFrame(FRAME, new Keys[0], padIndex, button));
            Frame(FRAME);
        }

        public static List<GameScreen> Screens
        {
            // A copy made on the game thread, so callers read a list the game's updates can't
            // change under them.
            get { return Run(() => new List<GameScreen>((List<GameScreen>)Field(Instance.ScreenManager, "screens"))); }
        }

        /// <summary>
        /// The screen on top, once the screens have settled
        /// </summary>
        public static GameScreen Top
        {
            // The last screen in the list is the one on top.
            get { return Screens.LastOrDefault(); }
        }

        /// <summary>
        /// Takes every screen off and starts the given one, as if the game had just come to it
        /// </summary>
        public static void StartAt(GameScreen screen)
        {
            PastPressStart();
            Show(screen);
        }

        /// <summary>
        /// Goes through the game's first screen, which hands on the save device, unless that was done
        /// </summary>
        public static void PastPressStart()
        {
            // A save device means the press-start screen was already passed.
            if (HalloweenGlobals.SaveDevice != null)
                return;
            Show(new PressStartScreen());
            Press(Keys.Enter);
        }

        static void Show(GameScreen screen)
        {
            Run(() =>
            {
                // The list is copied first, as RemoveScreen changes the list being walked.
                foreach (var old in new List<GameScreen>((List<GameScreen>)Field(Instance.ScreenManager, "screens")))
                    Instance.ScreenManager.RemoveScreen(old);
                Instance.ScreenManager.AddScreen(screen);
            });
            // 1.1 s gives 17 frames, so the new screen is updated before the test goes on.
            Hold(1.1f);
        }

        /// <summary>
        /// Waits until a screen of the type is on top and active
        /// </summary>
        public static T WaitFor<T>(float seconds = 3) where T : GameScreen
        {
            // A screen still coming on doesn't count. After the time is up, only the type is
            // asserted.
            HoldUntil(() => Top is T && Top.ScreenState == ScreenState.Active, seconds);
            Assert(Top is T, "expected " + typeof(T).Name + " on top, found " + Top?.GetType().Name);
            return (T)Top;
        }

        /// <summary>
        /// The level a play screen plays now
        /// </summary>
        public static GameLevel LevelOf(PlayScreen playScreen)
        {
            return (GameLevel)Field(playScreen, "currentLevel");
        }

        /// <summary>
        /// Writes a test level into the content and loads it; rows of '#' (solid) and '.', objects from Obj
        /// </summary>
        public static GameLevel Level(string name, string[] rows, params string[] objects)
        {
            WriteLevel(name, rows, objects);
            return Run(() => new GameLevel(name, Instance.Content));
        }

        public static void WriteLevel(string name, string[] rows, params string[] objects)
        {
            // '#' becomes the gid and anything else 0, which is no tile. Rows are joined by ",\n",
            // so ["#.", ".#"] with gid 1 gives "1,0,\n0,1".
            string csv(int gid) => string.Join(",\n", rows.Select(r => string.Join(",", r.Select(c => c == '#' ? gid : 0))));
            // Property strings start with "<property" and go into the map's properties; everything
            // else goes into the Action object group.
            var properties = objects.Where(o => o.StartsWith("<property")).ToArray();
            // The size comes from the first row, so all rows must be as long. Ground uses gid 1
            // and Collision gid 2 on the same cells. Except drops repeats, so identical Obj
            // strings give one object.
            string tmx = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                $"<map width=\"{rows[0].Length}\" height=\"{rows.Length}\" tilewidth=\"40\" tileheight=\"40\">\n" +
                "<properties>" + string.Concat(properties) + "</properties>\n" +
                "<tileset firstgid=\"1\" tilewidth=\"40\" tileheight=\"40\"><image source=\"../Graphics/Tiles/tiles.png\"/></tileset>\n" +
                $"<layer name=\"Ground\" width=\"{rows[0].Length}\" height=\"{rows.Length}\"><data encoding=\"csv\">{csv(1)}</data></layer>\n" +
                $"<layer name=\"Collision\" width=\"{rows[0].Length}\" height=\"{rows.Length}\"><data encoding=\"csv\">{csv(2)}</data></layer>\n" +
                "<objectgroup name=\"Action\">" + string.Concat(objects.Except(properties)) + "</objectgroup>\n</map>\n";
            // Written under the test output's Content/Levels, so the content loads it by name. A
            // level of the same name is overwritten.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Content", "Levels", name + ".tmx"), tmx);
        }

        /// <summary>
        /// A map object; properties as "Name=Value"
        /// </summary>
        public static string Obj(string type, string name, int x, int y, int width, int height, params string[] properties)
        {
            return $"<object name=\"{name}\" type=\"{type}\" x=\"{x}\" y=\"{y}\" width=\"{width}\" height=\"{height}\"><properties>" +
                string.Concat(properties.Select(Property)) + "</properties></object>";
        }

        /// <summary>
        /// A map property, as "Name=Value"
        /// </summary>
        public static string Property(string property)
        {
            // The text needs an '='. The value is the text between the first '=' and any second
            // one.
            var parts = property.Split('=');
            return $"<property name=\"{parts[0]}\" value=\"{parts[1]}\"/>";
        }

        /// <summary>
        /// Runs a level on its own for the given time with these keys held, as PlayScreen updates it
        /// </summary>
        public static void Step(GameLevel level, float seconds, params Keys[] keys)
        {
            StepUntil(level, () => false, seconds, keys);
        }

        public static bool StepUntil(GameLevel level, Func<bool> condition, float seconds, params Keys[] keys)
        {
            return Run(() =>
            {
                // Only the level updates, one FRAME at a time, with no screens, drawing or audio.
                for (float t = 0; t < seconds && !condition(); t += FRAME)
                {
                    Input(keys);
                    level.Update(FRAME);
                }
                return condition();
            });
        }

        /// <summary>
        /// Rows of a room 18 tiles high: walls at both ends, the floor's top at y = 640
        /// </summary>
        public static string[] Room(int width, int holeFrom = -1, int holeTo = -1)
        {
            var rows = new List<string>();
            for (int y = 0; y < 18; y++)
            {
                var row = new char[width];
                for (int x = 0; x < width; x++)
                    row[x] = x == 0 || x == width - 1 || (y >= 16 && (x < holeFrom || x > holeTo)) ? '#' : '.';
                rows.Add(new string(row));
            }
            return rows.ToArray();
        }

        /// <summary>
        /// The player, dropped onto the floor with its centre at x = 120 (so its feet at y = 640)
        /// </summary>
        public static readonly string PlayerObject = Obj("Player", "player", 100, 500, 40, 40, "Drop=Down");

        public static IEnumerable<T> ActorsOf<T>(GameLevel level) where T : Actor
        {
            return level.Actors.OfType<T>();
        }

        public static object Field(object owner, string name)
        {
            // GetField doesn't return a base class's private fields, so each type up the chain is
            // asked in turn.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return field.GetValue(owner);
            }
            // Thrown with the runtime type's name when no class in the chain has the field.
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        static void Assert(bool condition, string message)
        {
            // Inside TestGame the name Assert means this method, so xUnit's is named in full.
            Xunit.Assert.True(condition, message);
        }
    }
}
