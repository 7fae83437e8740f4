/*
 * Draws translucent overlays on each edge of the viewport, stretching a single white pixel: red
 * over the outer 5% and yellow over the next 5%.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace HalloweenGame
{
    public class SafeAreaComponent : DrawableGameComponent
    {
        Texture2D texture;
        SpriteBatch spriteBatch;

        int width;
        int height;
        int dx;
        int dy;

        Color notActionSafeColor = new Color(255, 0, 0, 127);
        Color notTitleSafeColor = new Color(255, 255, 0, 127);

        public SafeAreaComponent(Game game) : base(game)
        {

        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            texture = new Texture2D(GraphicsDevice, 1, 1);
            texture.SetData(new Color[] { Color.White });

            // The viewport size is read only here, so the bands keep their load-time size. For
            // example, 1280 by 720 gives dx = 64 and dy = 36.
            width = GraphicsDevice.Viewport.Width;
            height = GraphicsDevice.Viewport.Height;

            dx = (int)(width * 0.05);
            dy = (int)(height * 0.05);           
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, dy), notActionSafeColor);
            spriteBatch.Draw(texture, new Rectangle(0, height - dy, width, dy), notActionSafeColor);
            // The side strips start at dy and are shortened by the top and bottom bands, so the
            // corners are not painted twice.
            spriteBatch.Draw(texture, new Rectangle(0, dy, dx, height - 2 * dy), notActionSafeColor);
            spriteBatch.Draw(texture, new Rectangle(width - dx, dy, dx, height - 2 * dy), notActionSafeColor);

            spriteBatch.Draw(texture, new Rectangle(dx, dy, width - 2 * dx, dy), notTitleSafeColor);
            spriteBatch.Draw(texture, new Rectangle(dx, height - 2 * dy, width - 2 * dx, dy), notTitleSafeColor);
            // Likewise, the yellow side strips fit between the yellow top and bottom strips, from
            // 2 × dy to height - 2 × dy.
            spriteBatch.Draw(texture, new Rectangle(dx, 2 * dy, dx, height - 4 * dy), notTitleSafeColor);
            spriteBatch.Draw(texture, new Rectangle(width - 2 * dx, 2 * dy, dx, height - 4 * dy), notTitleSafeColor);
            spriteBatch.End();
        }

    }
}
