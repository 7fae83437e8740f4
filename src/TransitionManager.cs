using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Utility;

namespace HalloweenGame
{
	/// <summary>
	/// Moves from one level's picture to the next one's
	/// </summary>
	public class TransitionManager
	{
		Texture2D fromTexture;
		Texture2D toTexture;

		float duration;
		float elapsed;

		// 1 when a transition starts, falling to 0 at its end
		public float Position { get; protected set; }

		public TransitionManager(ContentManager content)
		{
		}

		public void StartTransition(float seconds, Texture2D from, Texture2D to)
		{
			duration = seconds;
			elapsed = 0;
			Position = 1.0f;
			fromTexture = from;
			toTexture = to;
		}

		public void Update(float deltaSeconds)
		{
			// elapsed is clamped at duration, so Position stops at exactly 0 and never goes
			// negative. PlayScreen waits for Position <= 0.
			elapsed = Math.Min(elapsed + deltaSeconds, duration);
			// A zero duration gives 0 at once, with no division. Example: with 2 s duration and
			// 0.5 s elapsed, Position = 1 - 0.25 = 0.75.
			Position = duration > 0 ? 1.0f - elapsed / duration : 0;
		}

		public void Draw(SpriteBatch spriteBatch)
		{
			// Nothing is drawn before the first StartTransition.
			if (fromTexture == null || toTexture == null)
				return;

			// the new picture shows through the old one as the position falls
			float amount = Interpolators.SmoothStep(0, 1, 1.0f - Position);

			spriteBatch.Begin();
			spriteBatch.Draw(fromTexture, Vector2.Zero, Color.White);
			spriteBatch.Draw(toTexture, Vector2.Zero, Color.White * amount);
			spriteBatch.End();
		}
	}
}
