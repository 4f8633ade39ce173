using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MatchRemoveGame2NameSpace
{
	/// <summary>
	/// The background screen sits behind all the other menu screens.
	/// </summary>
	class BackgroundScreen : GameStateManagement.GameScreen
	{
		#region Fields
		/// <summary>
		/// Each background screen owns its own content manager so Unload frees only its texture.
		/// </summary>
		private ContentManager content;		//!< content manager to load background content
		private Texture2D backgroundTexture;//!< image of background loaded from file
		#endregion

		#region Initialization
		/// <summary>
		/// Constructor.
		/// </summary>
		public BackgroundScreen()
		{
			TransitionOnTime = TimeSpan.FromSeconds(0.5);
			TransitionOffTime = TimeSpan.FromSeconds(0.5);
		}

		/// <summary>
		/// Load graphics content for the screen.
		/// </summary>
		public override void Activate(bool instancePreserved)
		{
			if (!instancePreserved)
			{
				if (content == null)
				{
					content = new ContentManager(ScreenManager.Game.Services, "Content");
				}

				this.backgroundTexture = content.Load<Texture2D>("graphics/background_game");
			}
		}

		/// <summary>
		/// Unloads content associated with the screen.
		/// </summary>
		public override void Unload()
		{
			content.Unload();
		}
		#endregion

		/// <summary>
		/// Updates the background screen.
		/// </summary>
		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			// Always passes false for covered, so the background keeps its transition and stays
			// drawn under every other screen.
			base.Update(gameTime, otherScreenHasFocus, false);
		}

		/// <summary>
		/// Draws the background screen.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

			Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
			Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
			
			spriteBatch.Begin();
            // Fades by darkening the colour rather than with transparency, so the background never
            // shows through to black with alpha.
            spriteBatch.Draw(this.backgroundTexture, fullscreen, new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha));
			spriteBatch.End();
		}
	}
}
