/*
 * A screen-space button that turns a press followed by a release inside its texture's rectangle
 * into a one-time restart request. It needs no physics: hit-testing uses a pixel rectangle fixed
 * at construction.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace MatchRemoveGame2NameSpace
{
    /// <summary>
    /// RestartButton
    /// </summary>
    class RestartButton
    {
	    enum buttonStates { Idle, Pending, Restarting };

	    private buttonStates buttonState;
	    private Texture2D texture;
	    private Vector2 position;
	    private Rectangle buttonArea;

        /// <summary>
        /// Constructor
        /// </summary>
	    public RestartButton(Texture2D buttonTexture, Vector2 buttonPosition)
	    {
		    texture = buttonTexture;

		    position = buttonPosition;

		    // Hit area equals the drawn texture at its position, in pixels.
		    buttonArea = new Rectangle((int)position.X, (int)position.Y, texture.Width, texture.Height);

		    buttonState = buttonStates.Idle;
	    }
        /// <summary>
        /// IsRestartPending
        /// </summary>
	    public bool IsRestartPending ()
	    {
		    bool result = false;

		    // Reading the request consumes it, so each press and release restarts only once.
		    if (buttonState == buttonStates.Restarting)
		    {
			    buttonState = buttonStates.Idle;
			    result = true;
		    }

		    return result;
	    }
        /// <summary>
        /// Reset
        /// </summary>
	    public void Reset()
	    {
		    buttonState = buttonStates.Idle;
	    }
        /// <summary>
        /// TouchEvent
        /// </summary>
	    public void TouchEvent(Point touchPoint, TouchLocationState touchState)
	    {
		    if (buttonArea.Contains(touchPoint))
		    {
			    if (touchState == TouchLocationState.Released && buttonState == buttonStates.Pending)
			    {
				    buttonState = buttonStates.Restarting;
			    }

			    if (touchState == TouchLocationState.Pressed && buttonState == buttonStates.Idle)
			    {
				    buttonState = buttonStates.Pending;
			    }
		    }
		    else
		    {
			    // Any event outside the area while held cancels the press.
			    if (buttonState == buttonStates.Pending)
			    {
				    buttonState = buttonStates.Idle;
			    }
		    }
	    }
        /// <summary>
        /// Draw
        /// </summary>
	    public void Draw(SpriteBatch spriteBatch)
	    {
		    spriteBatch.Draw(texture, position, Color.White);
	    }
    }
}
