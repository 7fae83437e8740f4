using System.Linq;
using Microsoft.Xna.Framework;
using Demina;
using TiledLib;
using Microsoft.Xna.Framework.Content;

namespace HalloweenGame.Actors
{
    /// <summary>
    /// An enemy that crawls left and right, "attached" to a moving platform
    /// </summary>
    public class Spider : Actor
    {
        /// <summary>
        /// How long the spider waits when it reaches an end point
        /// </summary>
        const float PAUSE_TIME = 3.0f;
        /// <summary>
        /// The horizontal crawling speed of the spider
        /// </summary>
        const float DEFAULT_WALK_SPEED = 100;
        /// <summary>
        /// The default max offset (left and right) from the spawning position
        /// </summary>
        const float DEFAULT_MAX_OFFSET = 200;
        /// <summary>
        /// The current game level
        /// </summary>
        GameLevel gameLevel;
        /// <summary>
        /// The maximum left position of the spider
        /// </summary>
        float maxLeft;
        /// <summary>
        /// The maximum right position of the spider
        /// </summary>
        float maxRight;
        /// <summary>
        /// The walk speed of the spider
        /// </summary>
        float walkSpeed;
        /// <summary>
        /// How long the spider has to pause
        /// </summary>
        float pauseTime;
        /// <summary>
        /// The name of the attached moving platform, null if none
        /// </summary>
        string attachName;
        /// <summary>
        /// The attached moving platform
        /// </summary>
        MovingPlatform attachedPlatform;
        /// <summary>
        /// Creates a new Spider
        /// </summary>
        /// <param name="position">The spawning position of the spider</param>
        /// <param name="properties">The spawning properties of the spider, containing overrides and such</param>
        /// <param name="gameLevel">The current level</param>
        /// <param name="contentManager">The Game1 ContentManager</param>
        public Spider (Vector2 position, PropertyCollection properties, GameLevel gameLevel, ContentManager contentManager)
        {
            // SETTING SOME BASICS
            DrawSortOrder = 4000;
            this.position = position;
            this.gameLevel = gameLevel;
            // SETTING THE DIMENSION AND SCALE
            float scaleFactor = 0.07f;
            scale = new Vector2(scaleFactor);
            // Art-space sizes are scaled to world units; for example, 1000x600 at 0.07 gives
            // 70x42, and the draw offset becomes (0, -7).
            dimensions = new Vector2(1000, 600) * scaleFactor;
            // THE DIMENSIONS OF THIS PROBABLY SHOULD NOT MATTER
            DrawOffset = new Vector2(0, -100) * scaleFactor;
            // SETTING THE DEFAULT SPIDER WALK OFFSET
            if (properties["MaxLeft"] != null) // MAXLEFT IS JUST SPECIFIED
            {
                // MaxLeft and MaxRight are absolute X positions, while the Offset variants are
                // measured from spawn; with no overrides, a spawn at X 500 patrols 300 to 700.
                maxLeft = (float)properties["MaxLeft"];
            }
            else if (properties["MaxLeftOffset"] != null)
            {
                // SPECIFY AN OFFSET
                maxLeft = position.X - (float)properties["MaxLeftOffset"];
            }
            else // JUST USE DEFAULT
            {
                maxLeft = position.X - DEFAULT_MAX_OFFSET;
            }

            if (properties["MaxRight"] != null) // MAXRIGHT IS JUST SPECIFIED
            {
                maxRight = (float)properties["MaxRight"];
            }
            else if (properties["MaxRightOffset"] != null)
            {
                // SPECIFY AN OFFSET
                maxRight = position.X + (float)properties["MaxRightOffset"];
            }
            else // JUST USE DEFAULT
            {
                maxRight = position.X + DEFAULT_MAX_OFFSET;
            }
            walkSpeed = DEFAULT_WALK_SPEED;
            // Only the presence of Flip is checked, so any value, including false, flips the
            // spider.
            if (properties["Flip"] != null)
            {
                flipVertically = true;
            }
            if (properties["Attach"] != null)
            {
                attachName = properties["Attach"].RawValue;
            }
            // LOAD ANIMATIONS
            animationPlayer.AddAnimation("idle", contentManager.Load<Animation>("Graphics/Animations/Spider/idle"));
            animationPlayer.AddAnimation("walk", contentManager.Load<Animation>("Graphics/Animations/Spider/walk"));
            // START WALK ANIMATION
            animationPlayer.StartAnimation("walk");
        }
        /// <summary>
        /// Update the spider moving across left and right
        /// </summary>
        /// <param name="deltaSeconds">The time since last frame</param>
        public override void UpdateActor (float deltaSeconds)
        {
            // The search repeats every frame until a match is found; a same-named actor that is
            // not a MovingPlatform yields null, so the search keeps running.
            if (!string.IsNullOrEmpty(attachName) && attachedPlatform == null)
            {
                // TRY TO FIND PLATFORM
                foreach (Actor actor in gameLevel.Actors)
                {
                    if (actor.Name == attachName)
                    {
                        attachedPlatform = actor as MovingPlatform;
                        break;
                    }
                }
            }
            if (attachedPlatform != null)
            {
                // The platform is updated first so that MoveThisFrame holds this frame's movement
                // before the spider copies it.
                attachedPlatform.Update(deltaSeconds);
                position += attachedPlatform.MoveThisFrame;
                // Both bounds shift with the platform so the patrol range stays fixed relative to
                // it.
                maxLeft += attachedPlatform.MoveThisFrame.X;
                maxRight += attachedPlatform.MoveThisFrame.X;
            }
            // SHOULD WE BE PAUSING, OR WALKING
            if (pauseTime > 0)
            {
                pauseTime -= deltaSeconds;
                if (pauseTime <= 0)
                {
                    pauseTime = 0;
                    // WE WILL "TURN AROUND" BY SWITCHING DIRECTIONS
                    this.Direction = Direction == Direction.Left ? Direction.Right : Direction.Left;
                    animationPlayer.TransitionToAnimation("walk", 0.25f);
                }
            }
            else
            {
                // At 100 units per second and a 0.016 second frame, the spider moves 1.6 units.
                float movement = walkSpeed * deltaSeconds * (Direction == Direction.Left ? -1 : 1);
                position.X += movement;

                // Clamping to the edge and starting a pause keeps the spider within bounds even
                // when a large step overshoots.
                if (position.X <= maxLeft)
                {
                    position.X = maxLeft;
                    pauseTime = PAUSE_TIME;
                    animationPlayer.TransitionToAnimation("idle", 0.5f);
                }
                if (position.X >= maxRight)
                {
                    position.X = maxRight;
                    pauseTime = PAUSE_TIME;
                    animationPlayer.TransitionToAnimation("idle", 0.5f);
                }
            }
        }
    }
}
