/*
 * A fixed 56×56 tappable button that draws only its texture, faded by Alpha.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;

namespace MatchRemoveGame2NameSpace
{
	class TinyButton : Button
	{
		public Texture2D buttonTexture = null;
		
		public TinyButton(Vector2 position, Texture2D texture)
			:base()
		{
			Position = position;
			buttonTexture = texture;
			Size = new Vector2(56,56);
			// Called after Size is set, so the tap area covers the full 56×56 square.
			SetTapArea();
		}
	
		protected override void OnTapped()
		{
			base.OnTapped();
		}
		
		public override void Draw(GameScreen screen)
		{
			SpriteBatch spriteBatch = screen.ScreenManager.SpriteBatch;
			
			// A null texture simply draws nothing.
			if(buttonTexture != null)
			{
				spriteBatch.Draw(buttonTexture, Position, Color.White * Alpha);
			}	
		}
		
	}
}
