/*
 * Counts game time once Reset arms it and calls the tick action when the tick length has passed. A
 * repeating timer rearms itself by subtraction; any other timer goes inactive.
 */
using System;
using Microsoft.Xna.Framework;

namespace Utility
{
    /// <summary>
    /// Calls its tick action each time its tick length has passed, once or repeatedly
    /// </summary>
    public sealed class Timer
    {
        private float tickLength;
        private float elapsed;
        private bool repeats;
        private Action<Timer> tick;

        public bool IsActive { get; private set; }

        public void Reset(float tickLength, bool repeats, Action<Timer> tick)
        {
            this.tickLength = tickLength;
            this.repeats = repeats;
            this.tick = tick;
            this.elapsed = 0;
            this.IsActive = true;
        }

        public void Update(GameTime gameTime)
        {
            if (!this.IsActive)
            {
                return;
            }
            this.elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // There is at most one tick per Update, and the overshoot is kept: with length 0.5,
            // elapsed 0.4 plus a 0.2 frame gives 0.6, so one tick fires and 0.1 is carried.
            if (this.elapsed >= this.tickLength)
            {
                if (this.repeats)
                {
                    this.elapsed -= this.tickLength;
                }
                else
                {
                    this.IsActive = false;
                }
                this.tick(this);
            }
        }
    }
}
