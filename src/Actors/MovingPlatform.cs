/*
 * Drives a platform that travels horizontally or vertically, built from a Tiled object's bounds
 * and properties. The constructor fixes speed, direction, end points and whether it starts moving.
 * UpdateActor advances it each frame and bounces it or halts it at the ends, and Draw tiles it
 * from cap and middle textures. MoveThisFrame holds the last frame's displacement so other actors
 * can ride along. The moving flag is shared by UpdateActor and the two switch handlers, which
 * start, stop or toggle the platform.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TiledLib;

namespace HalloweenGame.Actors
{
    public class MovingPlatform : Actor, ISwitchable
    {
        const float DEFAULT_SPEED = 5;

        /// <summary>
        /// Middle tile textures, used in turn across the platform as mp_0, mp_1, mp_2, mp_0 and so
        /// on.
        /// </summary>
        Texture2D[] mpTextures = new Texture2D[3];
        Direction movingDirection;
        /// <summary>
        /// True when a Stop object bounds the travel; a platform set up only by Direction keeps
        /// going in a straight line for as long as moving is set.
        /// </summary>
        bool stop;
        /// <summary>
        /// Set by the Wait property; only a waiting platform can be started by FirePlayerOnEvent.
        /// </summary>
        bool waiting;
        bool moving;
        /// <summary>
        /// When set, reaching either end snaps the platform onto that end and clears moving instead
        /// of bouncing back.
        /// </summary>
        bool autoStop;
        /// <summary>
        /// With a Stop object, startPosition ends up holding the smaller coordinate on the travel
        /// axis and stopPosition the larger; UpdateActor's end checks rely on that order.
        /// </summary>
        Vector2 startPosition;
        Vector2 stopPosition;
        /// <summary>
        /// Platform width divided by 40 with integer division: a 200-wide platform gives 5, and
        /// Draw puts 3 middle tiles between the two caps.
        /// </summary>
        int sections;
        Texture2D mpLeft;
        Texture2D mpRight;

		/// <summary>
		/// Displacement applied by the last UpdateActor call, and zero while the platform is
		/// stopped.
		/// </summary>
		public Vector2 MoveThisFrame { get; protected set; }

		public MovingPlatform(Rectangle startBounds, PropertyCollection properties, GameLevel gameLevel, 
								Microsoft.Xna.Framework.Content.ContentManager contentManager)
        {
            DrawSortOrder = 250; // lower Z ordering than the player anim so they can walk behind them
            dimensions = new Vector2(startBounds.Width, startBounds.Height);
            startPosition = new Vector2(startBounds.Center.X, startBounds.Center.Y);
            position = startPosition;
            moving = true;

            // Configure how we move based on the properties
            float speed;
            if (properties["Speed"] != null)
            {
                speed = (float)properties["Speed"];
            }
            else
            {
                speed = DEFAULT_SPEED;
            }
            // Wait and NotMoving both leave the platform idle, but only Wait also lets the player
            // event start it later.
            if (properties["Wait"] != null)
            {
                waiting = true;
                moving = false;
            }
            if (properties["NotMoving"] != null)
            {
                moving = false;
            }
            autoStop = properties["AutoStop"] != null;
			if (properties["Start"] != null)
            {
                var startObject = gameLevel.ActionLayer.GetObject(properties["Start"].RawValue);
                // The Start marker must be the same size as the platform, and its centre replaces
                // the spawn centre as the start point.
                if (startObject.Bounds.Width != startBounds.Width || startObject.Bounds.Height != startBounds.Height)
                {
                    throw new Exception("MovingPlatform start object dimensions do not match start dimensions");
                }
                position = startPosition = new Vector2(startObject.Bounds.Center.X, startObject.Bounds.Center.Y);
            }
			if (properties["Stop"] != null)
			{
				var stopObject = gameLevel.ActionLayer.GetObject(properties["Stop"].RawValue);
				if (stopObject.Bounds.Width != startBounds.Width || stopObject.Bounds.Height != startBounds.Height)
				{
					throw new Exception("MovingPlatform stop object dimensions do not match start dimensions");
				}
				if (stopObject.Bounds.Center.X == startPosition.X && stopObject.Bounds.Center.Y == startPosition.Y)
				{
					throw new Exception("MovingPlatform start and stop positions cannot be the same");
				}
				else if (stopObject.Bounds.Center.X == startPosition.X)
				{
					// The ends are swapped so startPosition is the upper end, while the platform
					// still spawns at the original start (now stopPosition) and heads Up. For
					// example, start Y 400 and stop Y 100 give startPosition Y 100, stopPosition Y
					// 400 and a spawn at 400.
					if (stopObject.Bounds.Center.Y < startPosition.Y)
					{
						stopPosition = startPosition;
						startPosition = new Vector2(stopObject.Bounds.Center.X, stopObject.Bounds.Center.Y);
						position = stopPosition;
						movingDirection = Direction.Up;
					}
					else
					{
						stopPosition = new Vector2(stopObject.Bounds.Center.X, stopObject.Bounds.Center.Y);
						movingDirection = Direction.Down;
					}
				}
				else if (stopObject.Bounds.Center.Y == startPosition.Y)
				{
					// The same swap on the horizontal axis: a stop to the left becomes
					// startPosition, and the platform spawns at the right end moving Left.
					if (stopObject.Bounds.Center.X < startPosition.X)
					{
						stopPosition = startPosition;
						startPosition = new Vector2(stopObject.Bounds.Center.X, stopObject.Bounds.Center.Y);
						position = stopPosition;
						movingDirection = Direction.Left;
					}
					else
					{
						stopPosition = new Vector2(stopObject.Bounds.Center.X, stopObject.Bounds.Center.Y);
						movingDirection = Direction.Right;
					}
				}
				else
				{
					throw new Exception("MovingPlatform stop object needs to line up vertically or horizontally with start position");
				}
				stop = true;
			}
			else if (properties["Direction"] != null)
			{
				var dir = properties["Direction"].RawValue;
				if (dir == "Up")
				{
					movingDirection = Direction.Up;
				}
				else if (dir == "Down")
				{
					movingDirection = Direction.Down;
				}
				else if (dir == "Left")
				{
					movingDirection = Direction.Left;
				}
				else
				{
					// Any Direction value other than Up, Down or Left falls through to Right.
					movingDirection = Direction.Right;
				}
				stop = false;
			}
			else
			{
				throw new Exception("Either Stop or Direction must be present in MovingPlatform properties");
			}
			// Velocity is speed along the unit vector for the direction, and UpdateActor scales it
			// by deltaSeconds; Y grows downward, so Up is negative.
			switch (movingDirection)
			{
				case Direction.Up:
					velocity = speed * new Vector2(0, -1);
					break;
				case Direction.Down:
					velocity = speed * new Vector2(0, 1);
					break;
				case Direction.Left:
					velocity = speed * new Vector2(-1, 0);
					break;
				case Direction.Right:
					velocity = speed * new Vector2(1, 0);
					break;
			}

            // Load static textures
            sections = startBounds.Width / 40;
            mpLeft = contentManager.Load<Texture2D>("Graphics/Animations/MovingPlatform/mp_left");
            mpRight = contentManager.Load<Texture2D>("Graphics/Animations/MovingPlatform/mp_right");
            mpTextures[0] = contentManager.Load<Texture2D>("Graphics/Animations/MovingPlatform/mp_0");
            mpTextures[1] = contentManager.Load<Texture2D>("Graphics/Animations/MovingPlatform/mp_1");
            mpTextures[2] = contentManager.Load<Texture2D>("Graphics/Animations/MovingPlatform/mp_2");
        }

		public override void UpdateActor(float deltaSeconds)
		{
			// Check to see if we are moving
			if (!moving) 
			{
				// Zero is reported so actors riding the platform don't move while it is stopped.
				MoveThisFrame = Vector2.Zero;
				return;
			}

			// first move the tiled object
			var copyPosition = position;
			// The position saved just above lets MoveThisFrame cover the whole step, including any
			// bounce.
			position += velocity * deltaSeconds;

			// Check to see if it needs to stop or roll around
			if (stop)
			{
				bool positionChecked = false;
				// Each pass folds any overshoot back across the end it passed and reverses
				// direction, repeating until the position is in range, so a step longer than the
				// whole range folds more than once. Example: moving Down with stopPosition.Y 300,
				// a step ending at 304 becomes 296 moving Up.
				while (!positionChecked)
				{
					switch (movingDirection)
					{
						case Direction.Up:
							if (position.Y < startPosition.Y)
							{
								// We need to back up the position
								movingDirection = Direction.Down;
								velocity *= -1;
								position.Y = startPosition.Y + (startPosition.Y - position.Y);
								// With autoStop the folded point is replaced by the end itself;
								// the next pass checks the new, opposite direction, finds the
								// position in range and ends the loop.
								if (autoStop)
								{
									position.Y = startPosition.Y;
									moving = false;
								}
							}
							else
							{
								// Everything is ok
								positionChecked = true;
							}
							break;
						case Direction.Down:
							if (position.Y > stopPosition.Y)
							{
								// We need to back up the position
								movingDirection = Direction.Up;
								velocity *= -1;
								position.Y = stopPosition.Y - (position.Y - stopPosition.Y);
								if (autoStop)
								{
									position.Y = stopPosition.Y;
									moving = false;
								}
							}
							else
							{
								// Everything is ok
								positionChecked = true;
							}
							break;
						case Direction.Left:
							if (position.X < startPosition.X)
							{
								// We need to back up the position
								movingDirection = Direction.Right;
								velocity *= -1;
								position.X = startPosition.X + (startPosition.X - position.X);
								if (autoStop)
								{
									position.X = startPosition.X;
									moving = false;
								}
							}
							else
							{
								// Everything is ok
								positionChecked = true;
							}
							break;
						case Direction.Right:
							if (position.X > stopPosition.X)
							{
								// We need to back up the position
								movingDirection = Direction.Left;
								velocity *= -1;
								position.X = stopPosition.X - (position.X - stopPosition.X);
								if (autoStop)
								{
									position.X = stopPosition.X;
									moving = false;
								}
							}
							else
							{
								// Everything is ok
								positionChecked = true;
							}
							break;
					}
				}
			}

			MoveThisFrame = position - copyPosition;
		}

		public override void Draw(SpriteBatch spriteBatch, Matrix transform)
        {
            // Drawing starts left of centre by half the middle run plus the left cap's width, so
            // the middle tiles are centred on position. With 5 sections that is -(60 + cap width)
            // in X, and half the cap height up in Y.
            Vector2 offset = new Vector2( -(sections-2)/2.0f * 40 - mpLeft.Width, -mpLeft.Height / 2);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, transform);
            spriteBatch.Draw(mpLeft, position + offset, Color.White);
            offset.X += mpLeft.Width;
            for (int i = 0; i < sections-2; i++)
            {
                spriteBatch.Draw(mpTextures[i % 3], position + offset, Color.White);
                offset.X += 40;
            }
            spriteBatch.Draw(mpRight, position + offset, Color.White);
            spriteBatch.End();
            base.Draw(spriteBatch, transform);
        }

        #region ISwitchable Members

        public void FirePlayerOnEvent(Player player)
        {
            // Only starts a platform created with Wait, and never stops one.
            if (!moving && waiting)
            {
                moving = true;
            }
        }

        public void FireSwitchEvent(ISwitch s)
        {
            // A switch toggles movement on any platform, so it can both start and stop it,
            // including one set with NotMoving.
            moving = !moving;
        }

        #endregion
    }
}
