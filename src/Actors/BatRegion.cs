/*
 * Spawns bats from a fixed pool across the camera view while the player is flagged as inside this
 * rectangular region. The constructor builds every bat up front and registers each with the
 * level's actors, so UpdateActor only re-enables idle bats through Reset. PlayerInRegion has to be
 * set true again within four updates or the flag lapses and spawning stops. Bats enter from the
 * side the player is facing.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace HalloweenGame.Actors
{
	public class BatRegion : Actor
	{
		const int PLAYER_RESET_COUNTDOWN = 4;
		const int DEFAULT_MAX_BATS = 5;
		const float DEFAULT_MIN_DELAY = 2.0f;
		const float DEFAULT_MAX_DELAY = 2.0f;

		GameLevel gameLevel;

		int playerResetCountdown;
		bool playerInRegion;
		/// <summary>
		/// Setting true refills the countdown to 4 updates; setting false leaves the countdown
		/// unchanged.
		/// </summary>
		public bool PlayerInRegion { get { return playerInRegion; } set { playerInRegion = value; if (playerInRegion) playerResetCountdown = PLAYER_RESET_COUNTDOWN; } }

		List<Bat> bats;

		float batTimer;

		float minDelay;
		float maxDelay;

		float startY;

		public BatRegion(Rectangle bounds, TiledLib.PropertyCollection properties, GameLevel gameLevel, ContentManager contentManager)
		{
			position = new Vector2(bounds.Center.X, bounds.Center.Y);

			this.gameLevel = gameLevel;

			dimensions = new Vector2(bounds.Width, bounds.Height);

			// Create the pool of bats.
			int maxBats;
			// Optional map properties override the defaults; the stored value is unboxed as int,
			// so it must already be one.
			if (properties["MaxBats"] != null)
				maxBats = (int)properties["MaxBats"];
			else
				maxBats = DEFAULT_MAX_BATS;

			bats = new List<Bat>(maxBats);
			for (int i = 0; i < maxBats; i++)
			{
				var bat = new Bat(gameLevel, contentManager);
				// Bats are registered once and reused, so the pool size caps how many can fly at
				// the same time.
				gameLevel.Actors.Add(bat);

				bats.Add(bat);
			}

			if (properties["MaxDelay"] != null)
				maxDelay = (float)properties["MaxDelay"];
			else
				maxDelay = DEFAULT_MAX_DELAY;

			if (properties["MinDelay"] != null)
				minDelay = (float)properties["MinDelay"];
			else
				minDelay = DEFAULT_MIN_DELAY;

			if (properties["StartY"] != null)
				startY = (float)properties["StartY"];
			else
				startY = bounds.Center.Y;
		}

		public override void UpdateActor(float deltaSeconds)
		{
			// The spawn timer keeps running down while the player is outside, so a pending delay
			// can expire before re-entry.
			if (batTimer > 0)
				batTimer -= deltaSeconds;

			if (PlayerInRegion)
			{
				if (batTimer <= 0)
				{
					// Try to spawn a new bat.
					bool success = false;
					foreach (var bat in bats)
					{
						// Spawn and despawn points lie 100 units beyond the camera edges, so bats
						// appear and leave offscreen.
						float startX = gameLevel.Camera.TopLeft.X - 100;
						float endX = gameLevel.Camera.BottomRight.X + 100;

						if (!bat.Enabled)
						{
							// Facing left, the bat starts beyond the left edge and flies right,
							// toward the player.
							if (gameLevel.Player.Direction == Direction.Left)
							{
								bat.Reset(new Vector2(startX, startY), Direction.Right, endX);
							}
							else
							{
								bat.Reset(new Vector2(endX, startY), Direction.Left, startX);
							}
							success = true;
							break;
						}
					}

					// If every bat is busy the timer stays at or below zero, so the spawn is
					// retried on the next update.
					if (success)
					{
						// With the default min and max both 2.0, bats spawn exactly 2 seconds
						// apart.
						batTimer = NinjaGame.Instance.Random.NextFloat(minDelay, maxDelay);
					}
				}

				// Counts updates, not seconds: refreshed every frame the flag never lapses, but
				// after 4 updates without a refresh the region stops spawning.
				playerResetCountdown--;
				if (playerResetCountdown <= 0)
				{
					PlayerInRegion = false;
				}
			}
		}

		public override void Draw(SpriteBatch spriteBatch, Matrix transform)
		{
		}
	}
}
