/*
 * A bat that flies horizontally at constant speed over a span between startX and stopX, with a
 * looping flight animation. A bat built from map properties is always enabled, and it jumps back
 * to its start once both it and the start are off camera. A bat built without them starts
 * disabled, is launched by Reset, and turns itself off under the same off-camera test. Draw shows
 * nothing while the bat is disabled.
 */
using System;
using System.Linq;
using TiledLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace HalloweenGame.Actors
{
    public class Bat : Actor
    {
        /// <summary>
        /// World units per second; at 60 updates per second each step moves about 3.33 units.
        /// </summary>
        const float FLIGHT_SPEED = 200;

        GameLevel gameLevel;

        float startX;
        float stopX;

        bool enabled;

        /// <summary>
        /// When true, leaving the span off camera disables the bat; when false, the bat is sent
        /// back to startX.
        /// </summary>
        bool autoDisable;

        public bool Enabled
        {
            get { return enabled; }
        }

        public Bat(Vector2 position, PropertyCollection properties, GameLevel gameLevel, ContentManager contentManager)
        {
            this.DrawSortOrder = 3500f;
            this.gameLevel = gameLevel;
            float drawScale = 0.1f;
            scale = new Vector2(drawScale);
            // The box and draw offset are scaled with the sprite, so 500 by 160 becomes 50 by 16.
            dimensions = new Vector2(500, 160) * drawScale;
            DrawOffset = new Vector2(-50, -160) * drawScale;

            // Start and Stop must both be map properties holding floats; a null lookup for either
            // one throws.
            if (properties["Start"] != null)
            {
                startX = (float)properties["Start"];
            }
            else
            {
                throw new Exception("Need a start position for every Bat");
            }

            if (properties["Stop"] != null)
            {
                stopX = (float)properties["Stop"];
            }
            else
            {
                throw new Exception("Need a stop position for every Bat");
            }

            // The map position supplies only the height; the bat always starts at startX.
            this.position = new Vector2(startX, position.Y);
            this.Direction = (startX < stopX) ? Direction.Right : Direction.Left;

            animationPlayer.AddAnimation("flying", contentManager.Load<Demina.Animation>("Graphics/Animations/Bat/flying"));
            animationPlayer.StartAnimation("flying");

            // A random head start in the animation keeps bats created together from flapping in
            // step.
            animationPlayer.Update(NinjaGame.Instance.Random.NextFloat());

            enabled = true;

            autoDisable = false;
        }

        public Bat(GameLevel gameLevel, ContentManager contentManager)
        {
            this.DrawSortOrder = 3500f;
            this.gameLevel = gameLevel;
            float drawScale = 0.1f;
            scale = new Vector2(drawScale);
            dimensions = new Vector2(500, 160) * drawScale;
            DrawOffset = new Vector2(-50, -160) * drawScale;

            animationPlayer.AddAnimation("flying", contentManager.Load<Demina.Animation>("Graphics/Animations/Bat/flying"));
            animationPlayer.StartAnimation("flying");

            animationPlayer.Update(NinjaGame.Instance.Random.NextFloat());

            enabled = false;

            autoDisable = true;
        }

        public void Reset(Vector2 position, Direction direction, float stopX)
        {
            this.enabled = true;
            this.position = position;
            this.startX = position.X;
            this.stopX = stopX;
            this.Direction = direction;
        }

        public override void UpdateActor(float deltaSeconds)
        {
            if (!enabled)
            {
                return;
            }

            float distanceDelta = FLIGHT_SPEED * deltaSeconds;

            position.X += distanceDelta * ((Direction == Direction.Right) ? 1 : -1);

            // The camera checks run only after the bat passes either end of its span, in either
            // direction: with a span of 100 to 400 flying right, x 403.3 starts them.
            if (position.X < Math.Min(startX, stopX) || position.X > Math.Max(startX, stopX))
            {
                // beyond camera?
                if (position.X < (gameLevel.Camera.TopLeft.X - 50) || position.X > (gameLevel.Camera.TopRight.X + 50) || position.Y < (gameLevel.Camera.TopLeft.Y - 50) || position.Y > (gameLevel.Camera.BottomRight.Y + 50))
                {
                    // The start point must be off camera as well, so a looping bat is not seen
                    // popping back; until then it keeps flying beyond its stop.
                    if (startX < (gameLevel.Camera.TopLeft.X - 50) || startX > (gameLevel.Camera.TopRight.X + 50) || position.Y < (gameLevel.Camera.TopLeft.Y - 50) || position.Y > (gameLevel.Camera.BottomRight.Y + 50))
                    {
                        if (autoDisable)
                        {
                            enabled = false;
                        }
                        else
                        {
                            position.X = startX;
                        }
                    }
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Matrix transform)
        {
            if (!enabled)
            {
                return;
            }

            base.Draw(spriteBatch, transform);
        }
    }
}
