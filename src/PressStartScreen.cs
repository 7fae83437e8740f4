/*
 * Title screen that waits for any of four controllers to press Start or A, or Enter on a PC. That
 * controller becomes the player, a shared save device is opened and the main menu takes over.
 * Drawing centres the title and prompt and lays a black overlay whose opacity follows the
 * transition.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace HalloweenGame
{
	/// <summary>
	/// The first screen: the controller that presses Start plays the game
	/// </summary>
	public class PressStartScreen : GameScreen
	{
		const float TITLE_Y = 200;
		const float PRESS_START_Y = 500;

		Texture2D background;
		SpriteFont titleFont;
		SpriteFont menuFont;

		public PressStartScreen()
		{
			TransitionOnTime = TimeSpan.FromSeconds(1);
			TransitionOffTime = TimeSpan.FromSeconds(1);
		}

		public override void LoadContent()
		{
			background = NinjaGame.Instance.Content.Load<Texture2D>("Graphics/Backgrounds/menu");
			titleFont = NinjaGame.Instance.Content.Load<SpriteFont>("Fonts/creditstitle");
			menuFont = NinjaGame.Instance.Content.Load<SpriteFont>("Fonts/menu");
		}

		public override void Update(GameTime gameTime)
		{
			if (!HasFocus)
				return;

			InputManager input = NinjaGame.Instance.InputManager;
			// Indices are checked from 0 to 3 and the loop returns on the first press, so if two
			// controllers press in the same frame the lowest index wins.
			for (int i = 0; i < 4; i++)
			{
				if ((NinjaGame.IsPC && input.IsNewKeyPress(Keys.Enter, i)) ||
					input.IsNewButtonPress(Buttons.Start, i) ||
					input.IsNewButtonPress(Buttons.A, i))
				{
					// This controller plays the game from now on
					HalloweenGlobals.PlayerIndex = i;
					HalloweenGlobals.SaveDevice = new EasyStorage.SharedSaveDevice();

					ScreenManager.AddScreen(new MainMenuScreen());
					ExitScreen(true);
					return;
				}
			}
		}

		public override void Draw()
		{
			SpriteBatch sb = NinjaGame.Instance.SpriteBatch;
			sb.Begin();

			sb.Draw(background, Vector2.Zero, Color.White);

			Vector2 size = titleFont.MeasureString("Bluebones' Curse");
			sb.DrawString(titleFont, "Bluebones' Curse", new Vector2(640 - size.X / 2, TITLE_Y), Color.Red);

			size = menuFont.MeasureString("Press Start");
			sb.DrawString(menuFont, "Press Start", new Vector2(640 - size.X / 2, PRESS_START_Y), Color.White);

			if (ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.TransitionOff)
			{
				// The overlay's alpha is 1 minus TransitionPosition: at position 0 the screen is
				// fully black, and at 1 it is clear.
				sb.Draw(NinjaGame.Instance.WhiteTexture, new Rectangle(0, 0, 1280, 720),
					new Color(0f, 0f, 0f, 1.0f - TransitionPosition));
			}

			sb.End();
		}
	}
}
