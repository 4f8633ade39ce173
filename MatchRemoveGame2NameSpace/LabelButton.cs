using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;

namespace MatchRemoveGame2NameSpace
{
    /// <summary>
    /// Menu button with a text label. An OnOffButton also shows its value and flips it on each tap
    /// before Tapped is raised; a locked button is drawn dimmed but still raises Tapped.
    /// </summary>
    class LabelButton : Button
    {
        public enum LabelButtonType { PressButton, OnOffButton };
        public enum OnOffValue { On, Off };

        public bool Locked = false;

        string text;
        int textOffset;
        LabelButtonType buttonType;
        OnOffValue onOffSetting = OnOffValue.On;

        public LabelButton(Vector2 position, string text)
            : this(position, text, LabelButtonType.PressButton, 15)
        {
        }

        /// <summary>
        /// textOffset is the label's indent in pixels from the button's left edge.
        /// </summary>
        public LabelButton(Vector2 position, string text, LabelButtonType type, int textOffset)
        {
            Position = position;
            Size = new Vector2(270, 60);
            SetTapArea();
            this.text = text;
            this.textOffset = textOffset;
            buttonType = type;
        }

        public LabelButtonType ButtonType
        {
            get { return buttonType; }
        }

        public OnOffValue OnOffSetting
        {
            get { return onOffSetting; }
        }

        public void SetOnOffValue(OnOffValue value)
        {
            onOffSetting = value;
        }

        protected override void OnTapped()
        {
            if (buttonType == LabelButtonType.OnOffButton)
                onOffSetting = onOffSetting == OnOffValue.On ? OnOffValue.Off : OnOffValue.On;
            base.OnTapped();
        }

        /// <summary>
        /// Draws inside the caller's SpriteBatch.Begin; calls with an int offset bind here too.
        /// </summary>
        public void Draw(GameScreen screen, float verticalOffset)
        {
            SpriteBatch spriteBatch = screen.ScreenManager.SpriteBatch;
            SpriteFont font = screen.ScreenManager.Font;
            float alpha = Locked ? Alpha * 0.4f : Alpha;
            Color textColor = new Color(161, 162, 167) * alpha;

            spriteBatch.Draw(screen.ScreenManager.BlankTexture,
                new Rectangle((int)Position.X, (int)(Position.Y + verticalOffset), (int)Size.X, (int)Size.Y),
                Color.Black * 0.25f * alpha);

            float y = (int)(Position.Y + verticalOffset + (Size.Y - font.MeasureString(text).Y) / 2);
            spriteBatch.DrawString(font, text, new Vector2(Position.X + textOffset, y), textColor);

            if (buttonType == LabelButtonType.OnOffButton)
            {
                string value = onOffSetting == OnOffValue.On ? "ON" : "OFF";
                spriteBatch.DrawString(font, value,
                    new Vector2((int)(Position.X + Size.X - 15 - font.MeasureString(value).X), y), textColor);
            }
        }
    }
}
