/*
 * Popup that shows one line of a speech at a time, taken by event from a fixed table or passed in
 * by a subclass. Each new press of Enter, A or Start by the chosen player moves to the next line.
 * Passing the last line calls the virtual Close, which subclasses such as the ending speech extend
 * before exiting.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace HalloweenGame
{
	/// <summary>
	/// A popup over the level with Bluebones' lines; the level waits behind it until the last line is read
	/// </summary>
	public class SpeechScreen : GameScreen
	{
		const float BOX_HEIGHT = 160;
		/// <summary>
		/// The box top is 720 - 60 - 160 = 500, so its bottom sits 60 pixels above the bottom of
		/// the 720-pixel screen.
		/// </summary>
		const float BOX_Y = 720 - 60 - BOX_HEIGHT;

		static readonly Dictionary<SpeechEvent, string[]> speeches = new Dictionary<SpeechEvent, string[]>()
		{
			{ SpeechEvent.Start, new string[] {
				"Blimey! The witches have cursed me to bones!",
				"They say the cursed coin can lift it. I'll find it." } },
			{ SpeechEvent.Legend, new string[] {
				"Legend has it the coin lies past the old crypt.",
				"And pumpkins hide where only the bold will look." } },
			{ SpeechEvent.Hurry, new string[] {
				"The moon is nearly full. I must hurry!" } }
		};

		string[] lines;
		int currentLine;
		SpriteFont font;

		/// <summary>
		/// An event missing from the table makes the dictionary lookup throw KeyNotFoundException.
		/// </summary>
		public SpeechScreen(SpeechEvent speechEvent)
			: this(speeches[speechEvent])
		{
		}

		protected SpeechScreen(string[] lines)
		{
			IsPopup = true;
			TransitionOnTime = TimeSpan.FromSeconds(0.5);
			this.lines = lines;
		}

		public override void LoadContent()
		{
			font = NinjaGame.Instance.Content.Load<SpriteFont>("Fonts/creditsentry");
		}

		public override void Update(GameTime gameTime)
		{
			if (!HasFocus)
				return;

			InputManager input = NinjaGame.Instance.InputManager;
			// Only the controller picked on the press start screen advances the speech.
			int playerIndex = HalloweenGlobals.PlayerIndex;
			if ((NinjaGame.IsPC && input.IsNewKeyPress(Keys.Enter, playerIndex)) ||
				input.IsNewButtonPress(Buttons.A, playerIndex) ||
				input.IsNewButtonPress(Buttons.Start, playerIndex))
			{
				currentLine++;
				if (currentLine >= lines.Length)
					Close();
			}
		}

		/// <summary>
		/// Called once the last line has been read
		/// </summary>
		protected virtual void Close()
		{
			ExitScreen(false);
		}

		public override void Draw()
		{
			SpriteBatch spriteBatch = NinjaGame.Instance.SpriteBatch;
			// After the last press, currentLine equals lines.Length while the screen transitions
			// off, so the index is clamped to keep the last line showing.
			string line = lines[Math.Min(currentLine, lines.Length - 1)];
			Vector2 size = font.MeasureString(line);

			spriteBatch.Begin();
			spriteBatch.Draw(NinjaGame.Instance.WhiteTexture, new Rectangle(100, (int)BOX_Y, 1080, (int)BOX_HEIGHT),
				new Color(0f, 0f, 0f, 0.7f * TransitionPosition));
			spriteBatch.DrawString(font, line, new Vector2(640 - size.X / 2, BOX_Y + (BOX_HEIGHT - size.Y) / 2),
				Color.White * TransitionPosition);
			spriteBatch.End();
		}
	}
}
