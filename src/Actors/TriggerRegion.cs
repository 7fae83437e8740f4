using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using TiledLib;

namespace HalloweenGame.Actors
{
	/// <summary>
	/// An unseen region that fires a switch event on its target the first time the player enters it
	/// </summary>
	public class TriggerRegion : Actor, ISwitch
	{
		GameLevel gameLevel;

		string targetName;

		public bool On { get; set; }

		public bool Enabled { get; set; }

		public TriggerRegion(Rectangle bounds, PropertyCollection properties, GameLevel gameLevel, ContentManager contentManager)
		{
			this.gameLevel = gameLevel;

			position = new Vector2(bounds.Center.X, bounds.Center.Y);
			dimensions = new Vector2(bounds.Width, bounds.Height);

			// The map object must carry a Target property. Its raw value is matched against actor
			// names when the region fires.
			targetName = properties["Target"].RawValue;

			Enabled = true;
		}

		/// <summary>
		/// Every ISwitchable actor with the target name gets the event, not just the first. Enabled
		/// is cleared only after all of them have been told.
		/// </summary>
		public void Trigger()
		{
			On = true;

			foreach (Actor actor in gameLevel.Actors)
			{
				if (actor.Name == targetName && actor is ISwitchable)
					(actor as ISwitchable).FireSwitchEvent(this);
			}

			Enabled = false;
		}
	}
}
