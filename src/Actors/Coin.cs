/*
 * A collectible coin actor scaled to half size, giving a 70 by 70 box from a 140-unit base. It
 * starts its coin animation at once and is hidden, not removed, when Enabled is cleared.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace HalloweenGame.Actors
{
	public class Coin : Actor
	{
		GameLevel gameLevel;

		public bool Enabled { get; set; }

		public Coin(Vector2 position, TiledLib.PropertyCollection properties, GameLevel gameLevel, ContentManager contentManager)
		{
			DrawSortOrder = 1000;

			this.position = position;
			this.gameLevel = gameLevel;

			var coinScale = 0.5f;

			scale = new Vector2(coinScale);

			dimensions = new Vector2(140, 140) * coinScale;

			Enabled = true;

			animationPlayer.AddAnimation("coin", contentManager.Load<Demina.Animation>("Graphics/Animations/Coin/coin"));

			animationPlayer.StartAnimation("coin");
		}

		public override void Draw(SpriteBatch spriteBatch, Matrix transform)
		{
			// A disabled coin skips only drawing; the actor itself stays in place.
			if (!Enabled)
				return;

			base.Draw(spriteBatch, transform);
		}
	}
}
