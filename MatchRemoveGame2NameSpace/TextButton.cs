/*
 * Draws a Button as a filled rectangle with four border strips and a centered upper-case label,
 * all faded by Alpha and moved down by verticalOffset. Only the two-argument Draw is overridden,
 * so the one-argument Draw still draws nothing. The offset moves the drawing only, not TapArea.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;

namespace MatchRemoveGame2NameSpace
{
    class TextButton : Button
    {
        public string Text = "Button";
        public int BorderThickness = 0;
        public Color BorderColor = Color.Transparent;
        public Color FillColor = Color.Transparent;
        /// <summary>
        /// Dark grey at 80 percent, which is further multiplied by Alpha when drawn.
        /// </summary>
        public Color TextColor = new Color(60, 60, 60) * 0.8f;

        public TextButton(string text)
        {
            this.Text = text;
        }

        public override void Draw(GameScreen screen, int verticalOffset)
        {
            SpriteBatch spriteBatch = screen.ScreenManager.SpriteBatch;
            SpriteFont font = screen.ScreenManager.Font;
            Texture2D blank = screen.ScreenManager.BlankTexture;
            // Rebuilt from Position and Size on every draw, so the drawn box follows moves even
            // when TapArea has not been refreshed.
            Rectangle area = new Rectangle((int)Position.X, (int)Position.Y,
                (int)Size.X, (int)Size.Y);

            // The fill, borders and text all move by verticalOffset.
            spriteBatch.Draw(blank, new Rectangle(area.Left, area.Top + verticalOffset, area.Width, area.Height), FillColor * Alpha);

            //sides
            spriteBatch.Draw(blank,
                new Rectangle(area.Left, area.Top + verticalOffset, area.Width, BorderThickness),
                BorderColor * Alpha);
            // The left and right strips run the full height and overlap the top and bottom strips
            // at the corners. A BorderThickness of 0 draws empty rectangles.
            spriteBatch.Draw(blank,
                new Rectangle(area.Left, area.Top + verticalOffset, BorderThickness, area.Height),
                BorderColor * Alpha);
            spriteBatch.Draw(blank,
                new Rectangle(area.Right - BorderThickness, area.Top + verticalOffset, BorderThickness, area.Height),
                BorderColor * Alpha);
            spriteBatch.Draw(blank,
                new Rectangle(area.Left, area.Bottom - BorderThickness + verticalOffset, area.Width, BorderThickness),
                BorderColor * Alpha);

            // The label is measured and drawn in upper case, so centering matches the drawn text.
            string label = Text.ToUpper();
            Vector2 textSize = font.MeasureString(label);
            Vector2 position = new Vector2(area.Center.X, area.Center.Y) - textSize / 2;

            // Truncating to whole pixels keeps the text on pixel boundaries. For example, a center
            // of 125, 37 with a 101 by 30 label gives 74.5, 22, which becomes 74, 22 before the
            // offset is added.
            position.X = (int)position.X;
            position.Y = (int)position.Y + verticalOffset;

            // The text is measured and drawn upper-case.
            spriteBatch.DrawString(font, label, position, TextColor * Alpha);
        }
    }
}
