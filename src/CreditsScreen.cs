/*
 * Shows a scrolling credits list over a fixed background, then returns to the results screen or
 * the main menu. The constructor builds the categories. LoadContent loads music, fonts and the
 * background, then measures the list's total height using the layout Draw uses. Update scrolls at
 * a constant speed and leaves on a confirm or cancel input, or once everything has scrolled past.
 * Draw moves the text with a translation matrix and fades in and out with a black overlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace HalloweenGame
{
    public class CreditsScreen : GameScreen
    {
        /// <summary>
        /// One block of credits: a heading followed by one line per name.
        /// </summary>
        private class Category
        {
            public string Heading { get; set; }
            public List<string> Names { get; set; }
            public Category()
            {
                Names = new List<string>();
            }
        }

        /// <summary>
        /// This is the vertical gap, in pixels, after the title and after each category, used both
        /// in the height measurement and in Draw.
        /// </summary>
        private const float GROUP_SPACING = 50f;
        private const float ITEM_SPACING = 10f;

        /// <summary>
        /// Scroll rate in pixels per second.
        /// </summary>
        private const float SCROLL_SPEED = 50f;

        private const float TITLE_X = 100f;
        private const float CATEGORY_X = 150f;
        private const float NAME_X = 200f;

        // List of all of our categories.
        private List<Category> categories;

        // Fonts and background.
        SpriteFont titleFont;
        SpriteFont headingFont;
        SpriteFont entryFont;
        Texture2D backgroundTexture;

        // Total area length to scroll through.
        float maxPosition;

        // Current position where we're displaying.
        float position = -720f;

        Color titleForeColor = Color.Red;
        Color titleBackColor = Color.Black;
        Color categoryForeColor = Color.Yellow;
        Color categoryBackColor = Color.Black;
        Color nameForeColor = Color.White;
        Color nameBackColor = Color.Black;

        /// <summary>
        /// Transitions last one second each way, so ExitScreen fades out instead of removing the
        /// screen at once.
        /// </summary>
        public CreditsScreen()
        {
            this.TransitionOnTime = TimeSpan.FromSeconds(1.0);
            this.TransitionOffTime = TimeSpan.FromSeconds(1.0);

            categories = new List<Category>();

            // Categories are drawn in the order they are added.
            categories.Add(new Category()
            {
                Heading = "Game Design",
                Names = new List<string>()
                {
                    "Dana Marlow",
                    "Robin Marlow"
                }
            });

            categories.Add(new Category()
            {
                Heading = "Art",
                Names = new List<string>()
                {
                    "Dana Marlow"
                }
            });

            categories.Add(new Category()
            {
                Heading = "Programming",
                Names = new List<string>()
                {
                    "Robin Marlow"
                }
            });

            categories.Add(new Category()
            {
                Heading = "Awesomest Daughter in the World",
                Names = new List<string>()
                {
                    "Casey Marlow"
                }
            });

            categories.Add(new Category()
            {
                Heading = "Music",
                Names = new List<string>()
                {
                    "Morgan Fielding (music.example)",
                    "“Danse Macabre - Busy Strings”",
                    "“Finding the Balance”",
                    "“Not As It Seems”",
                    "“One-eyed Maestro”",
                    "“Some Amount of Evil”"
                }
            });

            categories.Add(new Category()
            {
                Heading = "Sound effects",
                Names = new List<string>()
                {
                    "The Freesound Project (www.freesound.org)",
                    "sounduser1 - “36”",
                    "sounduser2 - “Footsteps on Tiles”",
                    "sounduser3 - “concrete blocks moving 2”"
                }
            });

            categories.Add(new Category()
            {
                Heading = "UI Elements",
                Names = new List<string>()
                {
                    "Taylor Brooks (uiassets.example)"
                }
            });

            categories.Add(new Category()
            {
                Heading = "Special thanks",
                Names = new List<string>()
                {
                    "Jordan Ellis",
                    "Pat Quinn",
                    "Lee Morrow",
                    "Drew Carter",
                    "Sam Whitaker",
                    "Pizza, for being delicious"
                }
            });
        }

        public override void LoadContent()
        {
            // Loads the credits track under the key "credits" and plays it as a one-song list.
            NinjaGame.Instance.AudioManager.LoadSong("credits", "Audio/Music/Finding the Balance", 
                NinjaGame.Instance.Content);
            NinjaGame.Instance.AudioManager.PlaySongs(new List<string>() { "credits" }, 2.0f);
            NinjaGame.Instance.AudioManager.ResetHighVolumeOnSongChange = true;

            titleFont = NinjaGame.Instance.Content.Load<SpriteFont>("Fonts/creditstitle");
            headingFont = NinjaGame.Instance.Content.Load<SpriteFont>("Fonts/creditscategory");
            entryFont = NinjaGame.Instance.Content.Load<SpriteFont>("Fonts/creditsentry");
            backgroundTexture = NinjaGame.Instance.Content.Load<Texture2D>("Graphics/Backgrounds/credits");

            // This must follow Draw's layout exactly: the title line and a gap, then for each
            // category its heading, one entry line per name and a gap. With the eight categories
            // here (22 names) the total is title + 8 headings + 22 entries + 9 × 50 pixels.
            maxPosition = titleFont.LineSpacing;
            maxPosition += GROUP_SPACING;

            foreach (Category cat in categories)
            {
                maxPosition += headingFont.LineSpacing;
                foreach (string name in cat.Names)
                {
                    maxPosition += entryFont.LineSpacing;
                }

                maxPosition += GROUP_SPACING;
            }
        }

        public override void Draw()
        {
            SpriteBatch batch = NinjaGame.Instance.SpriteBatch;

            // The background has its own untransformed batch, so it stays still while the text
            // batch scrolls.
            batch.Begin();
            batch.Draw(backgroundTexture, Vector2.Zero, Color.White);
            batch.End();

            float ypos = 0;

            // Translating by -position moves the text up. position starts at -720, so the title
            // begins one 720-pixel screen below the top and enters from the bottom.
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
                null, null, null, null, Matrix.CreateTranslation(0.0f, -position, 0.0f));

            // Draw title
            DrawStringWithBackColor(batch, titleFont, "Bluebones' Curse", 
                new Vector2(TITLE_X, ypos), titleForeColor, titleBackColor);
            // This is an assignment rather than an addition, which gives the categories the same
            // start as LoadContent's measurement.
            ypos = GROUP_SPACING + titleFont.LineSpacing;



            foreach (Category category in categories)
            {
                DrawStringWithBackColor(batch, headingFont, category.Heading,
                    new Vector2(CATEGORY_X, ypos), categoryForeColor, categoryBackColor);
                ypos += headingFont.LineSpacing;
                
                foreach (string name in category.Names)
                {
                    DrawStringWithBackColor(batch, entryFont, name,
                        new Vector2(NAME_X, ypos), nameForeColor, nameBackColor);
                    ypos += entryFont.LineSpacing;
                }

                ypos += GROUP_SPACING;
            }

            batch.End();

            // The overlay's alpha is 1 - TransitionPosition: fully opaque at 0 and clear at 1, so
            // the screen fades in and out over the transition times.
            if (this.ScreenState == ScreenState.TransitionOff || this.ScreenState == ScreenState.TransitionOn)
            {
                batch.Begin();
                batch.Draw(NinjaGame.Instance.WhiteTexture, 
                    new Rectangle(0, 0, 1280, 720),
                    new Color(0, 0, 0, 1.0f - this.TransitionPosition));
                batch.End();
            }
        }

        public void DrawStringWithBackColor(SpriteBatch spriteBatch, SpriteFont spriteFont, string text,
            Vector2 position, Color foreColor, Color backColor)
        {
            // Each line is centred at x = 640, half the 1280-wide screen, from its measured width;
            // only the Y of position is used.
            Vector2 pos = new Vector2(0.0f, position.Y);
            pos.X = 640 - (spriteFont.MeasureString(text).X / 2);
            // Four copies offset 2 pixels up, down, left and right in the back colour form an
            // outline. The foreground copy is drawn last so that it sits on top.
            spriteBatch.DrawString(spriteFont, text, pos + new Vector2(0, -2), backColor);
            spriteBatch.DrawString(spriteFont, text, pos + new Vector2(0, 2), backColor);
            spriteBatch.DrawString(spriteFont, text, pos + new Vector2(-2, 0), backColor);
            spriteBatch.DrawString(spriteFont, text, pos + new Vector2(2, 0), backColor);
            spriteBatch.DrawString(spriteFont, text, pos, foreColor);
        }

        public override void Update(GameTime gameTime)
        {
            // Input is read only for the player index stored in HalloweenGlobals.
            InputManager inputManager = NinjaGame.Instance.InputManager;
            int playerIndex = HalloweenGlobals.PlayerIndex;

            // On PC both keyboard keys and gamepad buttons leave the screen; on other platforms
            // only the gamepad buttons do.
            if (NinjaGame.IsPC)
            {
                if (inputManager.IsNewKeyPress(Keys.Enter, playerIndex) ||
                    inputManager.IsNewKeyPress(Keys.Z, playerIndex) ||
                    inputManager.IsNewKeyPress(Keys.X, playerIndex) ||
                    inputManager.IsNewKeyPress(Keys.Escape, playerIndex) ||
                    inputManager.IsNewButtonPress(Buttons.A, playerIndex) ||
                    inputManager.IsNewButtonPress(Buttons.B, playerIndex) ||
                    inputManager.IsNewButtonPress(Buttons.Start, playerIndex) ||
                    inputManager.IsNewButtonPress(Buttons.Back, playerIndex))
                {
                    // Go back to the results screen if we are coming from results, 
                    // otherwise go back to the main menu
                    if (HalloweenGlobals.TotalPlayTime > 0)
                        ScreenManager.AddScreen(new ResultsScreen());
                    else
                        ScreenManager.AddScreen(new MainMenuScreen());
                    // The next screen is added before this one starts fading. A positive total
                    // play time selects the results screen; otherwise the main menu is shown.
                    this.ExitScreen(true);
                }
            }
            else
            {
                if (inputManager.IsNewButtonPress(Buttons.A, playerIndex) ||
                       inputManager.IsNewButtonPress(Buttons.B, playerIndex) ||
                       inputManager.IsNewButtonPress(Buttons.Start, playerIndex) ||
                       inputManager.IsNewButtonPress(Buttons.Back, playerIndex))
                {
                    // Go back to the results screen if we are coming from results, 
                    // otherwise go back to the main menu
                    if (HalloweenGlobals.TotalPlayTime > 0)
                        ScreenManager.AddScreen(new ResultsScreen());
                    else
                        ScreenManager.AddScreen(new MainMenuScreen());

                    this.ExitScreen(true);
                }
            }

            // Scrolling continues during the fade. For example, with a measured height of 1200
            // pixels, the credits leave on their own after (720 + 1200) / 50 = 38.4 seconds.
            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            position += elapsedSeconds * SCROLL_SPEED;

            // Once position passes maxPosition, the last line has scrolled above the top edge.
            if (position > maxPosition)
            {
                // Go back to the results screen if we are coming from results, 
                // otherwise go back to the main menu
                if (HalloweenGlobals.TotalPlayTime > 0)
                    ScreenManager.AddScreen(new ResultsScreen());
                else
                    ScreenManager.AddScreen(new MainMenuScreen());

                this.ExitScreen(true);

            }
        }
    }
}
