/*
 * Draws a level-pack box turned about its centre, with a wrapper over it while locked or not
 * acquired and its name shrunk to fit across it. Opening is a timed sequence that Update advances
 * each frame: first the delay counts down, then any shake time, then openAmount rises from 0 to 1
 * over 300 ms. Draw reads the same fields, so the box wobbles only during the shake phase and the
 * tray shows once openAmount is above zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;

namespace MatchRemoveGame2NameSpace
{
    /// <summary>
    /// Pack selection matchbox, turned by its rotation and wrapped while locked or not acquired.
    /// OpenBox and ShakeOpenBox slide its tray out after a delay, the latter shaking the box first.
    /// </summary>
    class LevelPackButton : Button
    {
        public bool Locked;

        bool acquired;
        string name;
        float rotation;
        Texture2D boxTexture;
        Texture2D wrapTexture;

        bool opening = false;
        int openDelay;
        int shakeTime;
        /// <summary>
        /// 0 is closed and 1 is fully out; no code here sets it back to 0.
        /// </summary>
        float openAmount = 0;

        public LevelPackButton(Game game, Vector2 position, int rotationDegrees, bool locked, bool acquired,
            string name, int packNumber, Texture2D boxTexture, Texture2D wrapTexture)
        {
            Position = position;
            Size = new Vector2(boxTexture.Width, boxTexture.Height);
            SetTapArea();
            rotation = Global.DegreesToRadians(rotationDegrees);
            Locked = locked;
            this.acquired = acquired;
            this.name = name;
            this.boxTexture = boxTexture;
            this.wrapTexture = wrapTexture;
        }

        public void OpenBox(int delayMs)
        {
            opening = true;
            openDelay = delayMs;
            // Clearing the shake here means a plain OpenBox after ShakeOpenBox cancels the shake,
            // so ShakeOpenBox has to set shakeTime only after calling this.
            shakeTime = 0;
        }

        public void ShakeOpenBox(int delayMs)
        {
            OpenBox(delayMs);
            shakeTime = 600;
        }

        public void Update(GameTime gameTime)
        {
            // Truncated to whole milliseconds, so a 16.67 ms frame counts as 16.
            int elapsed = (int)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (!opening)
                return;
            // Only one phase advances per frame, and what a frame overshoots is not carried on:
            // with 10 ms of delay left and 16 ms elapsed, openDelay becomes -6 and shaking starts
            // on the next frame.
            if (openDelay > 0)
                openDelay -= elapsed;
            else if (shakeTime > 0)
                shakeTime -= elapsed;
            else
                openAmount = Math.Min(1f, openAmount + elapsed / 300f);
        }

        public override void Draw(GameScreen screen)
        {
            SpriteBatch spriteBatch = screen.ScreenManager.SpriteBatch;
            SpriteFont font = screen.ScreenManager.Font;
            Texture2D blank = screen.ScreenManager.BlankTexture;
            Vector2 center = Position + Size / 2;
            float angle = rotation;
            if (opening && openDelay <= 0 && shakeTime > 0)
                angle += (float)Math.Sin(shakeTime * 0.06f) * 0.08f;
            Color color = Color.White * Alpha;

            // The tray is drawn under the box and slides out of its top edge by up to 40 pixels.
            if (openAmount > 0)
            {
                // At openAmount 0.5 the offset is 20 pixels; it takes the current angle, wobble
                // included.
                Vector2 trayOffset = Global.RotateVector(new Vector2(0, -40 * openAmount), Vector2.Zero, angle);
                // The tray is the blank texture stretched to 12 pixels narrower and 8 pixels
                // shorter than the box, drawn first so the box covers the part that has not slid
                // out.
                spriteBatch.Draw(blank, center + trayOffset, null, new Color(120, 90, 60) * Alpha, angle,
                    new Vector2(blank.Width, blank.Height) / 2,
                    new Vector2((Size.X - 12) / blank.Width, (Size.Y - 8) / blank.Height), SpriteEffects.None, 0);
            }
            spriteBatch.Draw(boxTexture, center, null, color, angle, Size / 2, 1f, SpriteEffects.None, 0);
            if (Locked || !acquired)
                spriteBatch.Draw(wrapTexture, center, null, color, angle,
                    new Vector2(wrapTexture.Width, wrapTexture.Height) / 2, 1f, SpriteEffects.None, 0);

            Vector2 nameSize = font.MeasureString(name);
            // A 150 pixel name on a 120 pixel box is scaled to 110/150, about 0.73; names that
            // already fit keep scale 1.
            spriteBatch.DrawString(font, name, center, color, angle, nameSize / 2,
                Math.Min(1f, (Size.X - 10) / nameSize.X), SpriteEffects.None, 0);
        }
    }
}
