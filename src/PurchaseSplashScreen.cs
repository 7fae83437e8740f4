using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace HalloweenGame
{
    /// <summary>
    /// The screen that shows after a user purchases the game
    /// </summary>
    public class PurchaseSplashScreen : GameScreen
    {
        /// <summary>
        /// The texture used for the splash screen
        /// </summary>
        Texture2D texture;
        /// <summary>
        /// Creates a new PurchaseSplashScreen
        /// </summary>
        public PurchaseSplashScreen()
            : base()
        {
            // Fades in and out over one second each.
            TransitionOnTime = TimeSpan.FromSeconds(1);
            TransitionOffTime = TimeSpan.FromSeconds(1);
        }
        /// <summary>
        /// Loads all necessary content
        /// </summary>
        public override void LoadContent()
        {
            var content = NinjaGame.Instance.Content;
            texture = content.Load<Texture2D>("Graphics/Backgrounds/purchase");
        }
        /// <summary>
        /// Draws the screen
        /// </summary>
        public override void Draw()
        {
            var spriteBatch = NinjaGame.Instance.SpriteBatch;
            spriteBatch.Begin();
            spriteBatch.Draw(texture, Vector2.Zero, Color.White);
            if (this.ScreenState == ScreenState.TransitionOn || this.ScreenState == ScreenState.TransitionOff)
            {
                // Black overlay with alpha 1 - TransitionPosition fades the picture in and out.
                spriteBatch.Draw(NinjaGame.Instance.WhiteTexture, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, 1 - this.TransitionPosition));
            }
            spriteBatch.End();
        }
        /// <summary>
        /// Called to update the screen
        /// </summary>
        /// <param name="gameTime">The current game time</param>
        public override void Update(GameTime gameTime)
        {
            // Only the chosen player's input counts. Enter or Escape on PC, or Start or Back on
            // the pad, returns to the main menu.
            InputManager inputManager = NinjaGame.Instance.InputManager;
            int player = HalloweenGlobals.PlayerIndex;
            if ((NinjaGame.IsPC && (inputManager.IsNewKeyPress(Keys.Enter, player) || inputManager.IsNewKeyPress(Keys.Escape, player))) ||
                inputManager.IsNewButtonPress(Buttons.Start, player) || inputManager.IsNewButtonPress(Buttons.Back, player))
            {
                // The menu is added before this screen exits, so a screen is always queued to
                // follow.
                this.ScreenManager.AddScreen(new MainMenuScreen());
                this.ExitScreen(true);
            }
        }
    }
}
