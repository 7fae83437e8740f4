using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using TiledLib;

namespace HalloweenGame.Actors
{
	/// <summary>
	/// A wall of flames that kills the player while it burns; each switch event puts it out or lights it again
	/// </summary>
	public class FlameWall : Actor, ISwitchable
	{
		public bool Enabled { get; set; }

		public FlameWall(Rectangle bounds, PropertyCollection properties, GameLevel gameLevel, ContentManager contentManager)
		{
			DrawSortOrder = 3000;

			position = new Vector2(bounds.Center.X, bounds.Center.Y);
			dimensions = new Vector2(bounds.Width, bounds.Height);

			// the flame art is one tile, stretched across the bounds
			scale = dimensions / 40.0f;

			Enabled = true;

			animationPlayer.AddAnimation("flame", contentManager.Load<Demina.Animation>("Graphics/Animations/FlameWall/flame"));
			animationPlayer.StartAnimation("flame");
		}

		public void FireSwitchEvent(ISwitch s)
		{
			// Any switch toggles the wall, so two switch events in a row leave it as it was.
			Enabled = !Enabled;
		}

		public override void Draw(SpriteBatch spriteBatch, Matrix transform)
		{
			if (!Enabled)
				return;

			base.Draw(spriteBatch, transform);
		}
	}
}
