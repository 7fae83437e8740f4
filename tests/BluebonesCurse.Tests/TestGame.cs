using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using HalloweenGame;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BluebonesCurse.Tests
{
    /// <summary>
    /// The one HalloweenGame of the test run, started with RunOneFrame on a thread of its own (its GL context
    /// lives there); tests run their steps on that thread and feed input into the InputManager's states.
    /// </summary>
    public static class TestGame
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static TimeSpan total;

        public static global::HalloweenGame.HalloweenGame Game { get; private set; }

        static TestGame()
        {
            // Saves go to a folder of the test run's own
            string data = Path.Combine(Path.GetTempPath(), "bluebones-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);

            var queue = work;
            var thread = new Thread(() =>
            {
                foreach (Action action in queue.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.Start();
            // (a static member touched on the game's thread would wait for this constructor)
            var game = new global::HalloweenGame.HalloweenGame[1];
            work.Add(() => { game[0] = new global::HalloweenGame.HalloweenGame(new string[0]); });
            work.Add(() => game[0].RunOneFrame());
            Game = Run(() => game[0]);
        }

        /// <summary>
        /// Runs the action on the game's thread
        /// </summary>
        public static void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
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
        /// One frame of the given length with these keys held, as NinjaGame runs it: audio, input, screens, draw
        /// </summary>
        public static void Frame(float seconds, params Keys[] keys)
        {
            Run(() =>
            {
                var input = Game.InputManager;
                var current = (KeyboardState[])Field(input, "currentKeyboardStates");
                var previous = (KeyboardState[])Field(input, "previousKeyboardStates");
                for (int i = 0; i < 4; i++)
                {
                    previous[i] = current[i];
                    current[i] = new KeyboardState(keys);
                }
                var elapsed = TimeSpan.FromSeconds(seconds);
                total += elapsed;
                var gameTime = new GameTime(total, elapsed);
                Game.AudioManager.Update(seconds);
                Game.ScreenManager.Update(gameTime);
                Game.GraphicsDevice.Clear(Color.Black);
                Game.ScreenManager.Draw(gameTime);
            });
        }

        /// <summary>
        /// Frames of 1/30 s for the given time with these keys held
        /// </summary>
        public static void Hold(float seconds, params Keys[] keys)
        {
            for (float t = 0; t < seconds; t += 1 / 30f)
                Frame(1 / 30f, keys);
        }

        /// <summary>
        /// A key pressed for one frame and let go
        /// </summary>
        public static void Press(Keys key)
        {
            Frame(1 / 30f, key);
            Frame(1 / 30f);
        }

        public static List<GameScreen> Screens
        {
            get { return Run(() => new List<GameScreen>((List<GameScreen>)Field(Game.ScreenManager, "screens"))); }
        }

        public static T Top<T>() where T : GameScreen
        {
            var screens = Screens;
            return screens.Count > 0 ? screens[screens.Count - 1] as T : null;
        }

        /// <summary>
        /// Takes every screen off and starts the given one, as if the game had just come to it
        /// </summary>
        public static void StartAt(GameScreen screen)
        {
            Run(() =>
            {
                foreach (var old in new List<GameScreen>((List<GameScreen>)Field(Game.ScreenManager, "screens")))
                    Game.ScreenManager.RemoveScreen(old);
                Game.ScreenManager.AddScreen(screen);
            });
            Hold(1.2f);
        }

        public static object Field(object owner, string name)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }
    }
}
