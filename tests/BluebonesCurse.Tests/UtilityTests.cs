/*
 * Tests three pieces of support code: a timer collection driven by hand-made GameTime steps, a
 * transition whose position falls over a set time, and the audio manager's playlist. The audio
 * calls go through Run so they happen on the shared game's thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using HalloweenGame;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Utility;
using Xunit;
using static BluebonesCurse.Tests.TestGame;

namespace BluebonesCurse.Tests
{
    /// <summary>
    /// Timers, the level transition and the music
    /// </summary>
    public class UtilityTests
    {
        [Fact]
        public void ATimerTicksOnceAndARepeatingOneAgain()
        {
            var timers = new TimerCollection();
            int once = 0, repeating = 0;
            timers.Create(1.0f, false, t => once++);
            timers.Create(0.5f, true, t => repeating++);

            // Eight steps of 0.25 s make 2 s, so the one-off 1 s timer fires once and the 0.5 s
            // repeating one fires at 0.5, 1.0, 1.5 and 2.0, four times.
            for (int i = 0; i < 8; i++)
                timers.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.25)));

            Assert.Equal(1, once);
            Assert.Equal(4, repeating);
            Assert.Throws<ArgumentException>(() => timers.Create(0, false, t => { }));
        }

        [Fact]
        public void ATransitionFallsFromOneThroughHalfToZeroOverItsTime()
        {
            var transition = new TransitionManager(Instance.Content);
            transition.StartTransition(2.0f, Instance.WhiteTexture, Instance.WhiteTexture);

            Assert.Equal(1.0f, transition.Position);
            // After 1 s of the 2 s the position is halfway; the next 1.5 s goes past the end, and
            // the position stops at zero.
            transition.Update(1.0f);
            Assert.Equal(0.5f, transition.Position);
            transition.Update(1.5f);
            Assert.Equal(0.0f, transition.Position);
            Assert.Equal(0.5f, Interpolators.SmoothStep(10, 20, 0.5f)); // its easing, a 0..1 factor as each interpolator gives
        }

        [Fact]
        public void APlaylistPlaysItsSongsInTurnAfterFadingOutTheSongBefore()
        {
            var audio = Instance.AudioManager;
            Song first = null, second = null;
            Run(() =>
            {
                audio.LoadSong("first", "Audio/Music/One-eyed Maestro", Instance.Content);
                audio.LoadSong("second", "Audio/Music/Not As It Seems", Instance.Content);
                first = Instance.Content.Load<Song>("Audio/Music/One-eyed Maestro");
                second = Instance.Content.Load<Song>("Audio/Music/Not As It Seems");
                audio.PlaySongs(new List<string> { "first", "second" }, 0);
                audio.Update(0.1f);
            });
            // Each poll also advances the audio manager by 0.1 s, so polling is what moves the
            // playlist on; it gives null when nothing is playing.
            Song Playing() => Run(() => { audio.Update(0.1f); return MediaPlayer.State == MediaState.Playing ? MediaPlayer.Queue.ActiveSong : null; });
            bool Await(Song song) => SpinWait.SpinUntil(() => Playing() == song, 5000);

            Assert.Same(first, Playing());
            // Loading an already loaded name again must not restart or change the playing song.
            Run(() => audio.LoadSong("first", "Audio/Music/One-eyed Maestro", Instance.Content)); // loading again
            Assert.Same(first, Playing());
            Assert.True(Await(second));
            // After the second song the playlist wraps back to the first.
            Assert.True(Await(first));

            Run(() =>
            {
                audio.LoadSong("next", "Audio/Music/Some Amount of Evil", Instance.Content);
                // With a 1 s fade, 0.5 s in, the volume is near 0.5 and the old song still plays;
                // 0.6 s more ends the fade and starts the new song.
                audio.PlaySongs(new List<string> { "next" }, 1.0f);
                audio.Update(0.5f);
            });
            Assert.Equal(0.5f, MediaPlayer.Volume, 2);
            Assert.Same(first, MediaPlayer.Queue.ActiveSong);
            Run(() => audio.Update(0.6f));
            Assert.Equal("Audio/Music/Some Amount of Evil", MediaPlayer.Queue.ActiveSong.Name);
        }
    }
}
