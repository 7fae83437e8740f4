using System;
using HalloweenGame.Actors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace HalloweenGame
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// True when any bit of playerAction is set in p. A combined flag matches on one shared
        /// bit, not on all of them.
        /// </summary>
        public static bool Contains(this PlayerAction p, PlayerAction playerAction)
        {
            return (p & playerAction) != 0;
        }
        public static float FrameTime(this GameTime gameTime)
        {
            return (float)gameTime.ElapsedGameTime.TotalSeconds;
        }
        /// <summary>
        /// Return a random float between 0.0f and 1.0f.
        /// </summary>
        /// <param name="random"></param>
        /// <returns></returns>
        public static float NextFloat(this Random random)
        {
            // NextDouble stays below 1, but the float cast can round values just under 1 up to
            // exactly 1.0f.
            return (float)random.NextDouble();
        }
        
        /// <summary>
        /// Return a random float between minimum and maximum.
        /// </summary>
        /// <param name="random"></param>
        /// <param name="minimum"></param>
        /// <param name="maximum"></param>
        /// <returns></returns>
        public static float NextFloat(this Random random, float minimum, float maximum)
        {
            // Also works with minimum above maximum. For example, (2, 6) with 0.25 gives 3.
            return MathHelper.Lerp(minimum, maximum, NextFloat(random));
        }

        /// <summary>
        /// Return a random color that has a component lesser or equal to the maximum and greater or equal to the minimum.
        /// </summary>
        /// <param name="random"></param>
        /// <param name="minimum"></param>
        /// <param name="maximum"></param>
        /// <returns></returns>
        public static Color NextColor(this Random random, Color minimum, Color maximum)
        {
            // Each channel draws its own random value. The byte cast truncates, so 0 to 255 at
            // 0.999 gives 254.
            return new Color((byte)MathHelper.Lerp(minimum.R, maximum.R, NextFloat(random)),
                (byte)MathHelper.Lerp(minimum.G, maximum.G, NextFloat(random)),
                (byte)MathHelper.Lerp(minimum.B, maximum.B, NextFloat(random)),
                (byte)MathHelper.Lerp(minimum.A, maximum.A, NextFloat(random)));
        }

        /// <summary>
        /// Return a random vector whose components are greater or equal to the minimum
        /// and lesser or equal to the maximum.
        /// </summary>
        /// <param name="random"></param>
        /// <param name="minimum"></param>
        /// <param name="maximum"></param>
        /// <returns></returns>
        public static Vector2 NextVector2(this Random random, Vector2 minimum, Vector2 maximum)
        {
            return new Vector2(MathHelper.Lerp(minimum.X, maximum.X, NextFloat(random)),
                MathHelper.Lerp(minimum.Y, maximum.Y, NextFloat(random)));
        }

        /// <summary>
        /// Return a random unit vector2.
        /// </summary>
        /// <param name="random"></param>
        /// <returns></returns>
        public static Vector2 NextUnitVector2(this Random random)
        {
            float angle = random.NextFloat(-(float)Math.PI, (float)Math.PI);
            // The angle spans a full turn. Cos and sin of one angle give a vector of length 1, up
            // to float rounding.
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        public static bool HasPurchagePrivileges(this PlayerIndex player)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[player];

            // Guest users can not buy content
            if (gamer == null)
                return false;

            // Gamers who are not signed into Xbox Live can not buy
            // content, even if they have signed into Xbox Live in the past.
            if (!gamer.IsSignedInToLive)
                return false;

            // Make sure they have privileges to allow purchases
            return gamer.Privileges.AllowPurchaseContent;
        }
    }
}
