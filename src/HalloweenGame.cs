/*
 * Entry point and game-wide state. Main builds the single game instance, whose constructor adds
 * gamer services, a safe-area overlay when launched with -safearea, and the press-start screen.
 * SaveGame writes the progress kept in the static HalloweenGlobals fields as four
 * invariant-culture text lines. Screens across the game read and write those fields as shared
 * mutable state.
 */
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace HalloweenGame
{
	public class HalloweenGame : NinjaGame
	{
		public HalloweenGame(string[] args)
			: base(args)
		{
			// Variable time step: each update receives the real elapsed time, so per-frame logic
			// must scale by delta seconds.
			IsFixedTimeStep = false;
			SoundEffect.MasterVolume = 1.0f;

			Components.Add(new GamerServicesComponent(this));
			if (System.Array.IndexOf(ProgramArguments, "-safearea") >= 0)
				Components.Add(new SafeAreaComponent(this));
			ScreenManager.AddScreen(new PressStartScreen());
		}

		static void Main(string[] args)
		{
			using (var game = new HalloweenGame(args))
			{
				game.Run();
			}
		}

		public static void SaveGame(Stream stream)
		{
			// Line order is version, level name, play time, then pumpkin count, and a reader must
			// follow it.
			const int VERSION = 1;
			// Disposing the StreamWriter also closes the stream it was given.
			using (var writer = new StreamWriter(stream))
			{
				writer.WriteLine(VERSION.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
				writer.WriteLine(HalloweenGlobals.CurrentLevelName);
				writer.WriteLine(HalloweenGlobals.TotalPlayTime.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
				writer.WriteLine(HalloweenGlobals.PumpkinsCollected.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			}
		}
	}

	public class HalloweenGlobals
	{
		public const int PUMPKINS_POSSIBLE = 5;
		public const string SAVE_CONTAINER_NAME = "BluebonesCurse";
		public const string SAVE_FILE_NAME = "BluebonesCurse.savegame";
		public const string COMPLETION_FILE_NAME = "BluebonesCurse.complete";

		public const float VELOCITY_SCALE = 1.0f / 60.0f;
		/// <summary>
		/// VELOCITY_SCALE is 1/60, and its square, 1/3600, is used for acceleration.
		/// </summary>
		public const float ACCELERATION_SCALE = VELOCITY_SCALE * VELOCITY_SCALE;

		public const int BLUEBONES_VERSION = 1;

		public static int PlayerIndex = 0;
		public static float TotalPlayTime = 0;
		public static int PumpkinsCollected = 0;
		public static EasyStorage.SharedSaveDevice SaveDevice = null;
		public static string CurrentLevelName = "";
		public static int LastDeathSound = -1;
		public static bool PumpkinHeadMode = false;
	}
}
