/*
 * A physics-backed button that turns a press and release on its area into a reset request the game
 * polls. The constructor places a static body at the given pixel position with two polygon
 * fixtures defined in pixels relative to that spot. Only the first, four-sided fixture is
 * hit-tested by TouchEvent. The request stays raised until SetIdle is called, and Draw shows a
 * background plus the texture last passed to SetActiveButtonTexture, red at first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;

namespace MatchRemoveGame2NameSpace
{
    /// <summary>
    /// ResetButton
    /// </summary>
    class ResetButton
    {
        #region Private members

        /// <summary>
        /// Idle until pressed inside, Pending while held, Resetting after a release inside;
        /// Resetting is left only through SetIdle.
        /// </summary>
        enum buttonStates { Idle, Pending, Resetting };

	    private buttonStates buttonState;
	    private Vector2 position;

	    private Rectangle buttonArea;

	    private Texture2D texture;
        private Texture2D redTexture;
        private Texture2D greenTexture;

        private Texture2D activeTexture;

	    private Body body;

        #endregion

        #region Public methods
        /// <summary>
        /// Constructor
        /// </summary>
	    public ResetButton(Texture2D buttonTexture, Texture2D redButtonTexture, Texture2D greenButtonTexture, Vector2 buttonPosition, FarseerPhysics.Dynamics.World world)
	    {
		    texture = buttonTexture;
		    redTexture = redButtonTexture;
		    greenTexture = greenButtonTexture;

		    activeTexture = redButtonTexture;

		    position = new Vector2(texture.Width / 2, texture.Height / 2);

		    buttonArea = new Rectangle(0, 0, 140, 120);

		    buttonState = buttonStates.Idle;

		    // Fixture vertices below are local to this body, so they follow buttonPosition.
		    body = BodyFactory.CreateBody(world, Global.ToMeter(buttonPosition), this);

		    // Fixture 0, the four-sided shape TouchEvent tests, spanning about 11 to 131 pixels
		    // across and 1 to 119 down from the body origin.
		    PolygonShape boundingBox = new PolygonShape(new Vertices(new[] { Global.ToMeter(new Vector2(77.0f, 1.0f)),
			    Global.ToMeter(new Vector2(131.0f, 67.0f)),
			    Global.ToMeter(new Vector2(65.0f, 119.0f)),
			    Global.ToMeter(new Vector2(11.0f, 53.0f)) }), 0.0f);
		    body.CreateFixture(boundingBox);

		    // Fixture 1, a 121 by 57 pixel rectangle farther right; TouchEvent does not test it.
		    PolygonShape touchBox = new PolygonShape(new Vertices(new[] { Global.ToMeter(new Vector2(158, 6)),
			    Global.ToMeter(new Vector2(279, 6)),
			    Global.ToMeter(new Vector2(279, 63)),
			    Global.ToMeter(new Vector2(158, 63)) }), 0.0f);
		    Fixture fixture = body.CreateFixture(touchBox);

		    fixture.Restitution = 0.1f;
		    fixture.Friction = 0.4f;

		    body.IsStatic = true;
		    body.BodyType = BodyType.Static;

		    body.UserData = this;
	    }
        /// <summary>
        /// IsResetPending
        /// </summary>
	    public bool IsResetPending()
	    {
		    bool result = false;

		    // Only reports the state without clearing it, so it keeps returning true until
		    // SetIdle.
		    if (buttonState == buttonStates.Resetting)
            {
			    result = true;
            }

		    return result;
	    }
        /// <summary>
        /// SetIdle
        /// </summary>
        public void SetIdle()
	    {
		    buttonState = buttonStates.Idle;
	    }
        /// <summary>
        /// SetActiveButtonTexture
        /// </summary>
	    public void SetActiveButtonTexture(Texture2D texture)
	    {
		    activeTexture = texture;
	    }
        /// <summary>
        /// TouchEvent
        /// </summary>
	    public void TouchEvent(Point touchPoint, TouchLocationState touchState)
	    {
		    // Meters, since the fixture test works in physics world units.
		    Vector2 p = new Vector2(Global.ToMeter(touchPoint.X), Global.ToMeter(touchPoint.Y));

		    if (body.FixtureList[0].TestPoint(ref p))
		    {
			    if (touchState == TouchLocationState.Released && buttonState == buttonStates.Pending)
			    {
				    buttonState = buttonStates.Resetting;
			    }

			    if (touchState == TouchLocationState.Pressed && buttonState == buttonStates.Idle)
			    {
				    buttonState = buttonStates.Pending;
			    }
		    }
		    else
		    {
			    // Any event outside while held cancels the press, so a release outside never
			    // triggers a reset.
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
		    // Draw the button background.

		    spriteBatch.Draw(texture, Vector2.Zero, texture.Bounds,
				    Color.White, 0.0f, Vector2.Zero,
				    1.0f, SpriteEffects.None, 0.39f);

		    // Draw the red/green button graphics.

		    spriteBatch.Draw(activeTexture, new Vector2(16, 5), activeTexture.Bounds,
				    Color.White, 0.0f, Vector2.Zero,
				    1.0f, SpriteEffects.None, 0.38f);
	    }

        #endregion

    }
}
