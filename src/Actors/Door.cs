using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using TiledLib;

namespace HalloweenGame.Actors
{
	/// <summary>
	/// The level's exit: the player completes the level by interacting with it
	/// </summary>
	public class Door : Actor
	{
		public Door(Vector2 position, PropertyCollection properties, GameLevel gameLevel, ContentManager contentManager)
		{
			DrawSortOrder = 200;

			this.position = position;

			// This is a fixed 80x120 box. The player gets the interact prompt only while on the
			// ground with its centre X inside this width.
			dimensions = new Vector2(80, 120);

			animationPlayer.AddAnimation("door", contentManager.Load<Demina.Animation>("Graphics/Animations/Door/door"));
			animationPlayer.StartAnimation("door");
		}
	}
}
