/*
 * Shows the end-of-game results: secrets found, completion time and a time code, all built once in
 * the constructor from HalloweenGlobals. Constructing the screen also writes the completion file
 * when every pumpkin was found and deletes the save game, each only when a storage device is
 * valid. Update pulses the unlock text and returns to the main menu on confirm or back input.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace HalloweenGame
{
	public class ResultsScreen : GameScreen
	{
		const float THANKS_Y = 100;
		const float RESULTS_Y = 225;

		SpriteFont resultsFont;

		string secretsString;
		string timeString;
		string codeString;
		bool unlockedPumpkinheadMode;

		float unlockScale = 1.0f;

		public ResultsScreen()
		{
			// Marked Unique, so AddScreen ignores a second results screen while one exists.
			Unique = true;

			// Fade in/out takes a second.
			TransitionOnTime = TimeSpan.FromSeconds(1.0f);
			TransitionOffTime = TimeSpan.FromSeconds(1.0f);

			// Pre-calc text.
			TimeSpan time = TimeSpan.FromSeconds(HalloweenGlobals.TotalPlayTime);
			secretsString = string.Format("Secrets found: {0} / {1}", HalloweenGlobals.PumpkinsCollected, HalloweenGlobals.PUMPKINS_POSSIBLE);
			// Whole days are folded into hours, so 1 day, 2 h, 5 min and 9 s shows as 26:05:09.
			timeString = string.Format("Completion time: {0}:{1}:{2}", time.Days * 24 + time.Hours, time.Minutes.ToString("D2"), time.Seconds.ToString("D2"));
			codeString = string.Format("Time code: {0}", GenerateHash(time, HalloweenGlobals.PumpkinsCollected));

			// Generate the Pumpkinhead file if applicable.
			if (HalloweenGlobals.PumpkinsCollected == HalloweenGlobals.PUMPKINS_POSSIBLE && HalloweenGlobals.SaveDevice.HasValidStorageDevice)
			{
				// The completion marker is created only if it is not already there.
				if (!HalloweenGlobals.SaveDevice.FileExists(HalloweenGlobals.SAVE_CONTAINER_NAME, HalloweenGlobals.COMPLETION_FILE_NAME))
					HalloweenGlobals.SaveDevice.Save(HalloweenGlobals.SAVE_CONTAINER_NAME, HalloweenGlobals.COMPLETION_FILE_NAME, null);

				unlockedPumpkinheadMode = true;
			}
			
			// Delete the save game since we've finished.
			if (HalloweenGlobals.SaveDevice.HasValidStorageDevice)
				HalloweenGlobals.SaveDevice.Delete(HalloweenGlobals.SAVE_CONTAINER_NAME, HalloweenGlobals.SAVE_FILE_NAME);
		}

		/// <summary>
		/// Sums the Hours, Minutes and Seconds components and the pumpkin count, each plus one,
		/// times fixed weights, then formats the sum as hex padded to six digits. Example: 0 h 12
		/// min 30 s with 5 pumpkins gives 787 + 5347 + 93769 + 90179 + 24774 = 214856, which is
		/// "034748".
		/// </summary>
		string GenerateHash(TimeSpan time, int pumpkins)
		{
			int hash = 787;
			hash += (time.Hours + 1) * 5347;
			hash += (time.Minutes + 1) * 7213;
			hash += (time.Seconds + 1) * 2909;
			hash += (pumpkins + 1) * 4129;
			return hash.ToString("X6");
		}

		public override void LoadContent()
		{
			ContentManager content = NinjaGame.Instance.Content;

			resultsFont = content.Load<SpriteFont>("Fonts/menu");
		}

		public override void Draw()
		{
			// A running offset below RESULTS_Y; the unlock line adds a row only when it is shown.
			float totalHeight = 0;

			SpriteBatch spriteBatch = NinjaGame.Instance.SpriteBatch;
			spriteBatch.Begin();

			// Thanks for playing!
			Vector2 size = resultsFont.MeasureString("Thank you for playing!");
			spriteBatch.DrawString(resultsFont, "Thank you for playing!", new Vector2((1280 / 2) - size.X / 2, THANKS_Y), Color.Yellow);

			// Pumpkin count.
			size = resultsFont.MeasureString(secretsString);
			spriteBatch.DrawString(resultsFont, secretsString, new Vector2((1280 / 2) - size.X / 2, RESULTS_Y), Color.White);
			totalHeight += resultsFont.LineSpacing;

			// Pumpkinhead unlock.
			if (unlockedPumpkinheadMode)
			{
				size = resultsFont.MeasureString("Pumpkinhead Unlocked");
				// The origin is the text's centre, so unlockScale grows it in place, and half a
				// line spacing moves it down to the middle of its row.
				spriteBatch.DrawString(resultsFont, "Pumpkinhead Unlocked", new Vector2(1280 / 2, RESULTS_Y + totalHeight + (resultsFont.LineSpacing / 2)), Color.Yellow, 0, size / 2, unlockScale, SpriteEffects.None, 0);
				totalHeight += resultsFont.LineSpacing;
			}

			// Completion time.
			size = resultsFont.MeasureString(timeString);
			spriteBatch.DrawString(resultsFont, timeString, new Vector2((1280 / 2) - size.X / 2, RESULTS_Y + totalHeight), Color.White);
			totalHeight += resultsFont.LineSpacing;

			// Hash.
			size = resultsFont.MeasureString(codeString);
			spriteBatch.DrawString(resultsFont, codeString, new Vector2((1280 / 2) - size.X / 2, RESULTS_Y + totalHeight), Color.White);
			
			spriteBatch.End();

			if (ScreenState == ScreenState.TransitionOn ||
				ScreenState == ScreenState.TransitionOff)
			{
				spriteBatch.Begin();

				spriteBatch.Draw(NinjaGame.Instance.WhiteTexture,
					new Rectangle(0, 0, 1280, 720),
					new Color(0, 0, 0, 1.0f - TransitionPosition));

				spriteBatch.End();
			}
		}

		public override void Update(GameTime gameTime)
		{
			var input = NinjaGame.Instance.InputManager;
			int playerIndex = HalloweenGlobals.PlayerIndex;

			// Sine plus one runs from 0 to 2, so unlockScale swings between 1.0 and 1.1 with a
			// period of about 1.05 seconds.
			float timeScale = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 6) + 1;
			unlockScale = 1.0f + (timeScale * 0.05f);

			// Keyboard keys count only on PC; the Start and Back buttons work everywhere.
			if ((HalloweenGame.IsPC && (input.IsNewKeyPress(Keys.Enter, playerIndex) || input.IsNewKeyPress(Keys.Escape, playerIndex))) ||
				input.IsNewButtonPress(Buttons.Start, playerIndex) || input.IsNewButtonPress(Buttons.Back, playerIndex))
			{
				ScreenManager.AddScreen(new MainMenuScreen());
				ExitScreen(true);
			}
		}
	}
}
