using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using TiledLib;

namespace HalloweenGame.Actors
{
	/// <summary>
	/// Spikes that kill the player on touch
	/// </summary>
	public class Spikes : Actor
	{
		public Spikes(Rectangle bounds, PropertyCollection properties, GameLevel gameLevel, ContentManager contentManager)
		{
			// Actors are sorted ascending by DrawSortOrder when a level loads, so spikes draw in
			// front of actors with a lower value.
			DrawSortOrder = 300;

			position = new Vector2(bounds.Center.X, bounds.Center.Y);
			dimensions = new Vector2(bounds.Width, bounds.Height);

			// the spike art is one tile, stretched across the bounds
			scale = dimensions / 40.0f;

			animationPlayer.AddAnimation("spikes", contentManager.Load<Demina.Animation>("Graphics/Animations/Spikes/spikes"));
			animationPlayer.StartAnimation("spikes");
		}
	}
}
