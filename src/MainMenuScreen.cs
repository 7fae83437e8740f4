/*
 * Runs the title menu. LoadContent reads any save and the completion marker, builds the entry list
 * from trial mode and save presence, and starts the music. Update polls any pending message box,
 * moves a wrapping selection and hands the chosen entry to ProcessSelection, which acts on the
 * entry's text. Draw centres the outlined entries over the background and fades during
 * transitions. The entry labels link LoadContent and ProcessSelection, so both must use the same
 * strings.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace HalloweenGame
{
    public class MainMenuScreen : GameScreen
    {
        const float TEXT_X_OFFSET = 135;
        const float TEXT_Y_OFFSET = 110;
        const float VERTICAL_PADDING = 0;

        /// <summary>
        /// Entry labels and their measured sizes share indices, and both lists are rebuilt together
        /// in LoadContent.
        /// </summary>
        List<string> menuEntries = new List<string>();
        List<Vector2> entrySizes = new List<Vector2>();
        Texture2D background;
        int currentSelection;
        SpriteFont menuFont;

        // State
        bool savedGameAvailable = false;
        /// <summary>
        /// Filled only by LoadGame from a version 1 save, and passed to PlayScreen by Continue
        /// Game.
        /// </summary>
        string savedLevel;
        float savedPlaytime;
        int savedPumpkins;
        /// <summary>
        /// While set, Update polls the confirmation box each frame and ignores menu input.
        /// </summary>
        bool newGameMessageBox;
        bool cannotPurchaseMessageBox;
        /// <summary>
        /// Trial state seen on the previous Update, used to notice a purchase made while the menu
        /// is open.
        /// </summary>
        bool previousTrialMode;

        public MainMenuScreen()
        {
        }

        public override void LoadContent()
        {
            TransitionOnTime = TimeSpan.FromSeconds(1);
            TransitionOffTime = TimeSpan.FromSeconds(1);
            menuFont = NinjaGame.Instance.Content.Load<SpriteFont>("Fonts/menu");

            // Configure the save device and see if we have a game save available
            if (!Guide.IsTrialMode && HalloweenGlobals.SaveDevice.HasValidStorageDevice)
            {                
                // Saves are only looked for outside trial mode and with a valid storage device;
                // whether the completion file exists alone decides PumpkinHeadMode.
                if (HalloweenGlobals.SaveDevice.FileExists(HalloweenGlobals.SAVE_CONTAINER_NAME, HalloweenGlobals.SAVE_FILE_NAME))
                {
                    HalloweenGlobals.SaveDevice.Load(HalloweenGlobals.SAVE_CONTAINER_NAME, HalloweenGlobals.SAVE_FILE_NAME, LoadGame);
                }
                if (HalloweenGlobals.SaveDevice.FileExists(HalloweenGlobals.SAVE_CONTAINER_NAME, HalloweenGlobals.COMPLETION_FILE_NAME))
                {
                    HalloweenGlobals.PumpkinHeadMode = true;
                }
                else
                {
                    HalloweenGlobals.PumpkinHeadMode = false;
                }
            }

            // Build the menu choices
            menuEntries.Clear();
            menuEntries.Add("Play Game");
            // Trial players get Buy Game in the second slot, and full players get Continue Game
            // there only when a save was read. So with a save the list is Play Game, Continue
            // Game, Credits, Exit.
            if (Guide.IsTrialMode)
            {
                menuEntries.Add("Buy Game");
            }
            else if (savedGameAvailable)
            {
                menuEntries.Add("Continue Game");
            }
            menuEntries.Add("Credits");
            menuEntries.Add("Exit");
            // Index 1 is Continue Game here, because savedGameAvailable is only set by LoadGame,
            // which isn't called in trial mode.
            if (savedGameAvailable)
            {
                // Start on continue game
                currentSelection = 1;
            }

            // Figure out the sizes of each line and the size of the total menu screen
            entrySizes.Clear();
            foreach (string curEntry in menuEntries)
            {
                // Sizes are measured once here and reused by Draw for layout.
                entrySizes.Add(menuFont.MeasureString(curEntry));
            }

            // Initial screen elements
            background = NinjaGame.Instance.Content.Load<Texture2D>("Graphics/Backgrounds/menu");

            // Play some music
            NinjaGame.Instance.AudioManager.LoadSong("start", "Audio/Music/Danse Macabre - Busy Strings", NinjaGame.Instance.Content);
            NinjaGame.Instance.AudioManager.PlaySongs(new List<string> { "start" }, 2f);
            previousTrialMode = Guide.IsTrialMode;
        }

        private void LoadGame(Stream stream)
        {
            // Expected text, one value per line: a version number, then for version 1 either a
            // line starting with trial, or the level name, play time and pumpkin count, such as 1,
            // level_03, 512.5, 7. Numbers use the invariant culture, so the decimal separator is a
            // dot.
            using (StreamReader sr = new StreamReader(stream))
            {
                var line = sr.ReadLine();
                var version = int.Parse(line, NumberFormatInfo.InvariantInfo);
                switch (version)
                {
                    case (1):
                        line = sr.ReadLine();
                        // A save made in trial mode counts as no save.
                        if (line.Substring(0,5) == "trial")
                        {
                            savedGameAvailable = false;                            
                        }
                        else
                        {
                            savedLevel = line;
                            line = sr.ReadLine();
                            savedPlaytime = float.Parse(line, NumberFormatInfo.InvariantInfo);
                            line = sr.ReadLine();
                            savedPumpkins = int.Parse(line, NumberFormatInfo.InvariantInfo);
                            savedGameAvailable = true;
                        }
                        break;
                    // Unknown versions leave no saved game.
                    default:
                        savedGameAvailable = false;
                        break;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // State
            if (!HasFocus)
            {
                return;
            }

            // Check to see if the user has gone from trial to full (in the background) 
            // and we need to refresh the main menu
            bool trialMode = Guide.IsTrialMode;
            // On a switch from trial to full, the menu replaces itself with a fresh instance so
            // LoadContent rebuilds the entries and reads the save.
            if (previousTrialMode && !trialMode)
            {
                ScreenManager.AddScreen(new MainMenuScreen());
                ExitScreen(false);
            }
            previousTrialMode = trialMode;

            // Check to see if we have up or down press to select
            // Check to see if confirmation has been received at all
            if (newGameMessageBox)
            {
                int? result = SimpleMessageBox.ShowMessageBox(
                    (PlayerIndex)HalloweenGlobals.PlayerIndex,
                    "Continue?",
                    "Starting a new game will overwrite your current save game. Do you want to continue?",
                    new List<string> { "Yes", "No" }, 0, MessageBoxIcon.Warning
                );
                // Index 0 is Yes and 1 is No in the button list, and -1 is handled like No. Any
                // other result, null included, returns early with the flag still set, so the same
                // box is polled again on the next Update.
                switch (result)
                {
                    case (0):
                        newGameMessageBox = false;
                        ScreenManager.AddScreen(new PlayScreen("level_01"));
                        ExitScreen(true);
                        break;
                    case (1):
                    case (-1):
                        newGameMessageBox = false;
                        break;
                    default:
                        return;
                }
            }
            else if (cannotPurchaseMessageBox)
            {
                int? result = SimpleMessageBox.ShowMessageBox((PlayerIndex)HalloweenGlobals.PlayerIndex,
                    "Can't Purchase",
                    "Sorry, but the current Xbox Live profile does not have sufficient privileges to purchase the game. Please sign in to another account and try again.",
                    new List<string> { "OK" }, 0, MessageBoxIcon.Alert
                );
                // Same polling pattern: only 0 (OK) or -1 clears the flag.
                switch (result)
                {
                    case (-1):
                    case (0):
                        cannotPurchaseMessageBox = false;
                        break;
                    default:
                        return;
                }
            }
            else
            {
                InputManager im = NinjaGame.Instance.InputManager;
                // Escape on PC, or Back or B on the pad, quits the game from the menu.
                if ((NinjaGame.IsPC && im.IsNewKeyPress(Keys.Escape)) ||
                    im.IsNewButtonPress(Buttons.Back, HalloweenGlobals.PlayerIndex) ||
                    im.IsNewButtonPress(Buttons.B, HalloweenGlobals.PlayerIndex))
                {
                    NinjaGame.Instance.Exit();
                }
                else if ((NinjaGame.IsPC && im.IsNewKeyPress(Keys.Up)) ||
                    im.IsNewThumbstickDirection(Thumbstick.Left, ThumbstickDirection.Up, HalloweenGlobals.PlayerIndex) ||
                    im.IsNewButtonPress(Buttons.DPadUp, HalloweenGlobals.PlayerIndex))
                {
                    currentSelection--;
                }
                else if ((NinjaGame.IsPC && im.IsNewKeyPress(Keys.Down)) ||
                    im.IsNewThumbstickDirection(Thumbstick.Left, ThumbstickDirection.Down, HalloweenGlobals.PlayerIndex) ||
                    im.IsNewButtonPress(Buttons.DPadDown, HalloweenGlobals.PlayerIndex))
                {
                    currentSelection++;
                }

                // The selection wraps: with four entries, moving up from 0 gives 3 and moving down
                // from 3 gives 0.
                if (currentSelection < 0)
                {
                    currentSelection = menuEntries.Count - 1;
                }
                else if (currentSelection >= menuEntries.Count)
                {
                    currentSelection = 0;
                }

                // Check to see if confirmation has been received
                if (NinjaGame.IsPC && im.IsNewKeyPress(Keys.Enter) ||
                    im.IsNewButtonPress(Buttons.A, HalloweenGlobals.PlayerIndex) ||
                    im.IsNewButtonPress(Buttons.Start, HalloweenGlobals.PlayerIndex))
                {
                    // The condition above reads as (IsPC && Enter) || A || Start, since && binds
                    // tighter than ||; a selection moved this frame is processed in the same
                    // frame.
                    ProcessSelection(currentSelection);
                }
            }
        }

        private void ProcessSelection(int selection)
        {
            // Play Game asks for confirmation when a save exists; otherwise it starts the trial
            // level or level_01, depending on trial mode.
            if (menuEntries[selection] == "Play Game")
            {
                if (savedGameAvailable)
                {
                    newGameMessageBox = true;
                }
                else
                {
                    if (Guide.IsTrialMode)
                    {
                        ScreenManager.AddScreen(new PlayScreen("trial_level_01"));
                        ExitScreen(true);
                    }
                    else
                    {
                        ScreenManager.AddScreen(new PlayScreen("level_01"));
                        ExitScreen(true);
                    }
                }
            }
            else if (menuEntries[selection] == "Buy Game")
            {
                // Opens the marketplace when HasPurchagePrivileges is true for the player index;
                // otherwise it sets the flag that makes Update show the Can't Purchase box.
                if (((PlayerIndex)HalloweenGlobals.PlayerIndex).HasPurchagePrivileges())
                {
                    Guide.ShowMarketplace((PlayerIndex)HalloweenGlobals.PlayerIndex);
                }
                else
                {
                    cannotPurchaseMessageBox = true;
                }
            }
            else if (menuEntries[selection] == "Continue Game")
            {
                ScreenManager.AddScreen(new PlayScreen(savedLevel, savedPlaytime, savedPumpkins));
                ExitScreen(true);
            }
			else if (menuEntries[selection] == "Credits")
			{
				// The pumpkin count and play time globals are zeroed before the credits are shown.
				HalloweenGlobals.PumpkinsCollected = 0;
				HalloweenGlobals.TotalPlayTime = 0;
				ScreenManager.AddScreen(new CreditsScreen());
				ExitScreen(true);
			}
			else if (menuEntries[selection] == "Exit")
			{
				ScreenManager.Game.Exit();
			}
		}

        public override void Draw()
        {
            // Figure out the vertical offset so we're drawing from the top
            float totalHeight = 0;
            // Each entry adds its height and one padding, and the final subtraction removes the
            // padding after the last entry; VERTICAL_PADDING is 0, so this is just the summed
            // heights.
            foreach (var curEntry in entrySizes)
            {
                totalHeight += curEntry.Y;
                totalHeight += VERTICAL_PADDING;
            }
            totalHeight -= VERTICAL_PADDING;

            // Draw the menu choices
            SpriteBatch sb = NinjaGame.Instance.SpriteBatch;
            sb.Begin();

            // Background
            sb.Draw(background, Vector2.Zero, Color.White);

            // Text
            Vector2 curLocation = new Vector2(TEXT_X_OFFSET, 470 - totalHeight / 2);            
            {
                // The block is centred on y 470: four 50-high entries give totalHeight 200, so
                // drawing starts at 370.
                for (int i = 0; i < entrySizes.Count; i++)
                {
                    // Each entry is drawn as eight black copies, offset 3 pixels along the axes
                    // and 2 along the diagonals to form an outline, then once on top in yellow if
                    // selected or white otherwise.
                    var curEntry = menuEntries[i];
                    // draw the outline
                    sb.DrawString(menuFont, curEntry, curLocation + new Vector2(0, 3), Color.Black);
                    sb.DrawString(menuFont, curEntry, curLocation + new Vector2(0, -3), Color.Black);
                    sb.DrawString(menuFont, curEntry, curLocation + new Vector2(3, 0), Color.Black);
                    sb.DrawString(menuFont, curEntry, curLocation + new Vector2(-3, 0), Color.Black);
                    sb.DrawString(menuFont, curEntry, curLocation + new Vector2(2, 2), Color.Black);
                    sb.DrawString(menuFont, curEntry, curLocation + new Vector2(-2, -2), Color.Black);
                    sb.DrawString(menuFont, curEntry, curLocation + new Vector2(-2, 2), Color.Black);
                    sb.DrawString(menuFont, curEntry, curLocation + new Vector2(2, -2), Color.Black);
                    // draw it depending on if it's selected:
                    sb.DrawString(menuFont, curEntry, curLocation, i == currentSelection ? Color.Yellow : Color.White);
                    // use this to draw the next entry lower than the last
                    // add vertical padding
                    curLocation.Y += entrySizes[i].Y + VERTICAL_PADDING;
                }
            }
            // draw a screen-wide overlay depending on the gamestate
            if (this.ScreenState == ScreenState.TransitionOn ||
                this.ScreenState == ScreenState.TransitionOff)
            {
                // A black rectangle covers the 1280 by 720 screen with alpha 1 -
                // TransitionPosition, fully opaque at 0 and clear at 1.
                sb.Draw(NinjaGame.Instance.WhiteTexture, new Rectangle(0, 0, 1280, 720),
                            new Color(0f, 0f, 0f, 1.0f - TransitionPosition));
            }

            sb.End();
        }
    }
}
