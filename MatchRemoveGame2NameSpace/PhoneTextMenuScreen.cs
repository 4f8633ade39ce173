/*
 * Lays out a vertical column of text buttons centred on the screen and draws them, adding a scaled
 * title for popup menus. The layout runs once in Activate, before base.Activate; Draw then renders
 * each button with verticalOffset and, for popups, a title that slides upward as the screen
 * transitions.
 */
using System;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;

namespace MatchRemoveGame2NameSpace
{
    class PhoneTextMenuScreen : PhoneMenuScreen
    {
        public int verticalOffset;

        public PhoneTextMenuScreen(string title) : base(title)
        {
            // Adds vertical drag and flick to whichever gestures the base constructor already
            // enabled.
            EnabledGestures |= GestureType.VerticalDrag | GestureType.Flick;
            verticalOffset = 0;
        }
        
        public override void Activate(bool instancePreserved)
        {
            if (!instancePreserved)
            {
                Button button;
            
				float offsetY;
				
                if (IsPopup)
                {
                    // The column starts 40 pixels above the centre per button, plus 30 more for
                    // popups. For example, 3 buttons with centre Y 400 start at 280, or at 250 for
                    // a popup.
                    offsetY = ScreenManager.GraphicsDevice.Viewport.Bounds.Center.Y - 30 - 40 * MenuButtons.Count;
                }
                else
                {
                    offsetY = ScreenManager.GraphicsDevice.Viewport.Bounds.Center.Y - 40 * MenuButtons.Count;
                }

				float offsetX = ScreenManager.GraphicsDevice.Viewport.Bounds.Center.X;
	
                for (int i = 0; i < MenuButtons.Count; i++)
                {
                    button = MenuButtons[i];
					button.Position = new Vector2(offsetX - button.Size.X / 2, offsetY);
					// Each button is stacked directly below the previous one, using its own
					// height.
					offsetY += button.Size.Y;
                }
            }

            base.Activate(instancePreserved);
        }

        public override void HandleInput(GameTime gameTime, InputState input)
        {
            base.HandleInput(gameTime, input);
        }

		public override void Draw(GameTime gameTime)
		{
			GraphicsDevice graphics = ScreenManager.GraphicsDevice;
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
			SpriteFont font = ScreenManager.Font;
			
			spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, null);

            // Every entry is cast to TextButton, so the menu must contain only TextButtons or Draw
            // throws.
            foreach (Button button in MenuButtons)
            {
                ((TextButton)button).Draw(this,verticalOffset);
			}

            float posDelt = (float)Math.Pow(TransitionPosition,2);
          
            if (IsPopup)
            {
                Vector2 center = new Vector2(graphics.Viewport.Width / 2, 140);
                Vector2 origin = font.MeasureString(menuTitle) / 2;
                Color color = new Color(255, 255, 255) * TransitionAlpha;
                float scale = 1.25f;

                // Animate the title away from the menu.
                center.Y -= posDelt*100;
          

                spriteBatch.DrawString(font, menuTitle, center, color, 0,origin, scale, SpriteEffects.None, 0);
            }
            
			spriteBatch.End();

			base.Draw(gameTime);
		}
    }
}
