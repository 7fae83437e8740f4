/*
 * A popup pause menu drawn over the play screen that lets the player resume, reset the level, buy
 * the game while in trial mode, or go to the main menu. LoadContent builds the entry labels and
 * their measured sizes as two parallel lists. Update moves the highlighted index with wrap-around
 * and acts on the chosen label. Draw centres the lists on a 1280 by 720 area over a dimmed
 * backdrop. A purchase attempt without the needed privileges switches Update into polling a
 * message box until it is closed.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Utility;

namespace HalloweenGame
{
    public class PauseScreen : GameScreen
    {
        private const float VERTICAL_PADDING = 10f;

        /// <summary>
        /// menuEntries and entrySizes must keep the same length and order, since Draw indexes both
        /// with one counter; every change to the entries is followed by remeasuring.
        /// </summary>
        private List<string> menuEntries = new List<string>();
        private List<Vector2> entrySizes = new List<Vector2>();
        private int currentSelection;
        private SpriteFont menuFont;
        private PlayScreen playScreen;
        /// <summary>
        /// While true, Update only polls the message box and ignores menu input.
        /// </summary>
        private bool cannotPurchaseMessageBox;
        /// <summary>
        /// Trial mode as seen on the previous update, used to notice the switch from trial to full
        /// game.
        /// </summary>
        private bool previousTrialMode;

        public PauseScreen(PlayScreen playScreen)
        {
            IsPopup = true;
            this.playScreen = playScreen;
        }

        public override void LoadContent()
        {
            menuFont = NinjaGame.Instance.Content.Load<SpriteFont>("Fonts/pausemenu");

            menuEntries.Clear();
            menuEntries.Add("Resume Game");
            menuEntries.Add("Reset Level");
            if (Guide.IsTrialMode)
            {
                menuEntries.Add("Buy Game");
            }
            menuEntries.Add("Exit Game");

            entrySizes.Clear();
            foreach (string entry in menuEntries)
            {
                entrySizes.Add(menuFont.MeasureString(entry));
            }

            previousTrialMode = Guide.IsTrialMode;
        }

        #region update and draw

        public override void Update(GameTime gameTime)
        {
            if (!HasFocus)
            {
                return;
            }

            bool isTrialMode = Guide.IsTrialMode;

            // Once trial mode ends, the Buy Game entry is removed and the selection returns to the
            // first entry, because the old index could point past the shorter list.
            if (previousTrialMode && !isTrialMode)
            {
                menuEntries.Remove("Buy Game");

                currentSelection = 0;

                entrySizes.Clear();
                foreach (string entry in menuEntries)
                {
                    entrySizes.Add(menuFont.MeasureString(entry));
                }
            }

            previousTrialMode = isTrialMode;

            if (cannotPurchaseMessageBox)
            {
                int? result = SimpleMessageBox.ShowMessageBox((PlayerIndex)HalloweenGlobals.PlayerIndex, "Can't Purchase", "Sorry, but the current Xbox Live profile does not have sufficient privileges to purchase the game. Please sign in to another account and try again.", new List<string> { "OK" }, 0, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Alert);

                // null means the box is still open or the guide is showing, so the flag stays set
                // and polling continues. 0 is the OK button and -1 is a box dismissed without a
                // choice; both end the wait.
                switch (result)
                {
                    case null:
                        return;
                    case -1:
                    case 0:
                        cannotPurchaseMessageBox = false;
                        return;
                    default:
                        return;
                }
            }

            InputManager input = NinjaGame.Instance.InputManager;

            // Only one of back, up or down is handled per update, in that order, so Escape and Up
            // pressed together only close the screen.
            if ((NinjaGame.IsPC && input.IsNewKeyPress(Keys.Escape))
                || input.IsNewButtonPress(Buttons.B, HalloweenGlobals.PlayerIndex)
                || input.IsNewButtonPress(Buttons.Back, HalloweenGlobals.PlayerIndex))
            {
                ExitScreen(false);
            }
            else if   ((NinjaGame.IsPC && input.IsNewKeyPress(Keys.Up))
                    || input.IsNewThumbstickDirection(Thumbstick.Left, ThumbstickDirection.Up, HalloweenGlobals.PlayerIndex)
                    || input.IsNewButtonPress(Buttons.DPadUp, HalloweenGlobals.PlayerIndex))
            {
                currentSelection--;
            }
            else if  ((NinjaGame.IsPC && input.IsNewKeyPress(Keys.Down))
                    || input.IsNewThumbstickDirection(Thumbstick.Left, ThumbstickDirection.Down, HalloweenGlobals.PlayerIndex)
                    || input.IsNewButtonPress(Buttons.DPadDown, HalloweenGlobals.PlayerIndex))
            {
                currentSelection++;
            }

            // Wrap-around: moving up from the first of four entries gives -1, which becomes 3, and
            // moving down past the last entry gives 0.
            if (currentSelection < 0)
            {
                currentSelection = menuEntries.Count - 1;
            }
            else if (currentSelection >= menuEntries.Count)
            {
                currentSelection = 0;
            }

            // Confirm is checked after the wrap, so ProcessSelection always receives an index
            // inside the current list.
            if ((NinjaGame.IsPC && input.IsNewKeyPress(Keys.Enter))
                || input.IsNewButtonPress(Buttons.A, HalloweenGlobals.PlayerIndex)
                || input.IsNewButtonPress(Buttons.Start, HalloweenGlobals.PlayerIndex))
            {
                ProcessSelection(currentSelection);
            }
        }

        /// <summary>
        /// Actions are chosen by comparing label text, so these labels must match the ones added in
        /// LoadContent exactly.
        /// </summary>
        private void ProcessSelection(int selection)
        {
            if (menuEntries[selection] == "Resume Game")
            {
                ExitScreen(false);
            }
            else if (menuEntries[selection] == "Reset Level")
            {
                playScreen.ForceReset = true;
                ExitScreen(false);
            }
            else if (menuEntries[selection] == "Buy Game")
            {
                if (ExtensionMethods.HasPurchagePrivileges((PlayerIndex)HalloweenGlobals.PlayerIndex))
                {
                    Guide.ShowMarketplace((PlayerIndex)HalloweenGlobals.PlayerIndex);
                }
                else
                {
                    cannotPurchaseMessageBox = true;
                }
            }
            else if (menuEntries[selection] == "Exit Game")
            {
                this.ScreenManager.AddScreen(new MainMenuScreen());
            }
        }

        public override void Draw()
        {
            SpriteBatch spriteBatch = NinjaGame.Instance.SpriteBatch;

            spriteBatch.Begin();
            // Dims the whole 1280 by 720 area with black at 30% opacity before the menu is drawn.
            spriteBatch.Draw(NinjaGame.Instance.WhiteTexture, new Rectangle(0, 0, 1280, 720), new Color(0f, 0f, 0f, 0.3f));
            spriteBatch.End();

            // first loop to determine the menu block height
            float totalMenuBlockHeight = 0;
            foreach (Vector2 size in entrySizes)
            {
                totalMenuBlockHeight += size.Y;
                totalMenuBlockHeight += VERTICAL_PADDING;
            }
            // Padding lies only between entries, so one gap is removed. For example, three entries
            // 40 high give 3 × 50 − 10 = 140, and the block starts at y 360 − 70 = 290.
            totalMenuBlockHeight -= VERTICAL_PADDING;

            // meat and potatoes
            spriteBatch.Begin();

            Vector2 entryPosition = new Vector2(640, 360 - totalMenuBlockHeight / 2);
            for (int i = 0; i < entrySizes.Count; ++i)
            {
                entryPosition.X = 640 - entrySizes[i].X / 2;

                string entry = menuEntries[i];
                spriteBatch.DrawString(menuFont, entry, entryPosition, (i == currentSelection) ? Color.Yellow : Color.White);

                entryPosition.Y += entrySizes[i].Y + VERTICAL_PADDING;
            }
            spriteBatch.End();
        }

        #endregion
    }
}
