/*
 * Hands out pooled timers and ticks them on each update. The pool's predicate counts a timer as
 * live while IsActive, and CleanUp after each pass reclaims inactive timers for later Create
 * calls. Both methods lock the pool.
 */
using System;
using Microsoft.Xna.Framework;

namespace Utility
{
    public sealed class TimerCollection
    {
        private readonly Pool<Timer> timers = new Pool<Timer>(10,
            delegate(Timer t)
            { return t.IsActive; });

        public Timer Create(float tickLength, bool repeats, Action<Timer> tick)
        {
            if (tickLength <= 0)
            {
                throw new ArgumentException("tickLength must be greater than zero.");
            }
            if (tick == null)
            {
                throw new ArgumentNullException("tick");
            }
            Timer newTimer;
            lock (this.timers)
            {
                newTimer = this.timers.New();
                // Reset runs under the lock, so Update never sees a timer that is only partly set
                // up.
                newTimer.Reset(tickLength, repeats, tick);
            }
            return newTimer;
        }

        public void Update(GameTime gameTime)
        {
            lock (this.timers)
            {
                // Only the first ValidCount entries are ticked.
                for (int i = 0; i < this.timers.ValidCount; i++)
                {
                    this.timers[i].Update(gameTime);
                }
                this.timers.CleanUp();
            }
        }
    }
}
