using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;

namespace MatchRemoveGame2NameSpace
{
    /// <summary>
    /// Level selection button: the level number in a box and its 0 to 3 stars as lamps; a locked
    /// level is drawn dimmed.
    /// </summary>
    class LevelButton : Button
    {
        int levelNumber;
        int score;
        bool locked;

        public LevelButton(Vector2 position, int levelNumber, int score, bool locked)
        {
            Position = position;
            // The tap area is the 56 pixel box it draws, inside its 61 pixel row, so no two
            // buttons' areas overlap; the screen's later Size does not move it.
            Size = new Vector2(56, 56);
            SetTapArea();
            this.levelNumber = levelNumber;
            this.score = score;
            this.locked = locked;
        }

        public override void Draw(GameScreen screen)
        {
            ScreenManager screenManager = screen.ScreenManager;
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            float alpha = locked ? Alpha * 0.4f : Alpha;

            spriteBatch.Draw(screenManager.BlankTexture, new Rectangle((int)Position.X, (int)Position.Y, 56, 56),
                Color.Black * 0.3f * alpha);
            string number = levelNumber.ToString();
            spriteBatch.DrawString(screenManager.Font, number,
                Position + new Vector2(28, 28) + Global.GetStringDrawPosition(number, screenManager.Font),
                new Color(161, 162, 167) * alpha);

            // The stars sit to the right of the box, 40 pixels apart.
            for (int i = 0; i < 3; i++)
            {
                Texture2D light = i < score ? screenManager.greenLightOn : screenManager.greenLightOff;
                spriteBatch.Draw(light, Position + new Vector2(66 + 40 * i, 10), Color.White * alpha);
            }
        }
    }
}
