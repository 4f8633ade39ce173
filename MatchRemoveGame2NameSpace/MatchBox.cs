/*
 * Models a match box whose sleeve and sliding tray share one static physics body, used both for
 * collisions and touch hit-tests. The constructor builds that body, then fixes the pixel positions
 * of thirteen match slots and of both box parts from its transform, so these are computed once.
 * OpenBox and CloseBox either start a timed transition that Update advances each frame or jump
 * straight to the end state. The resulting vertical offset moves the tray, its shadows and the
 * matches in Draw, while the match count only decides how many slots are filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// MatchBox
    /// - Holds matches, when you open the Matchbox matches can be taken from it.
    /// </summary>
    public class MatchBox
    {
        /// <summary>
        /// None means Update leaves transitionPosition and boxOpenOffset alone.
        /// </summary>
        enum TransitionType { None, Opening, Closing };

        #region Private fields.

        /// <summary>
        /// Predefined locations where the matches can be drawn.
        /// </summary>
        private int[] predefMatchPosX = { -10, 15, -25, 0, -30, 30, 5, 25, 10, -5, -20, -15, 20 };
        private int[] predefMatchPosY = { 15, 18, 19, 15, 18, 14, 20, 16, 14, 18, 20, 15, 18 };
        /// <summary>
        /// Extra tilt in degrees per slot, added to the match angle in Draw; the three arrays are
        /// indexed together and each holds 13 entries.
        /// </summary>
        private int[] predefMatchRota = { 1, 0, -4, 6, 0, 0, -2, 1, 0, 8, 2, -1, 0 };

	    // Texture holders

	    private Texture2D matchBoxTexture;
	    private Texture2D matchBoxShadowTexture;
	    private Texture2D matchBoxInsideTexture;
	    private Texture2D matchBoxInsideShadowTexture;
	    private Texture2D matchBoxInsideShadowSmallTexture;
	    private Texture2D matchTexture;
	    private Texture2D matchShadowTexture;

	    /// <summary>
	    /// Milliseconds for a full open or close.
	    /// </summary>
	    private int transitionDuration = 1500;

	    private Vector2 position;
	    private float rotation;

	    // Physics

	    private World world;

	    private Body areaBody;

	    private int insideBoxClosedY;
	    private int insideBoxOpenY;

	    private Vector2 outsideBoxPosition;
	    private Vector2 insideBoxPosition;

	    // Logic

	    private uint matchCount;

	    private TouchLocationState touchState;

	    private List<Vector2> transformedMatchPosition;

	    private TransitionType ongoingTransition;

	    /// <summary>
	    /// 0 is fully open, 1 fully closed; boxOpenOffset.Y follows it between 0 and 40 pixels.
	    /// </summary>
	    private float transitionPosition;
	    private Vector2 boxOpenOffset;

        #endregion

        #region Public methods.

        /// <summary>
        /// MatchBox constructor.
        /// </summary>
        /// <param name="matchBoxTexture">Outer part of the match box as a texture.</param>
        /// <param name="matchBoxShadowTexture">Shadow of the outer match box.</param>
        /// <param name="matchBoxInsideTexture">Inside part of the match box as a texture.</param>
        /// <param name="matchBoxInsideShadowTexture">Shadow of the inner match box.</param>
        /// <param name="matchBoxInsideShadowSmallTexture">Shadow of the inner match box (small).</param>
        /// <param name="matchTexture">Match texture.</param>
        /// <param name="matchShadowTexture">Match texture's shadow texture.</param>
        /// <param name="world">Reference to the physics world.</param>
        /// <param name="position">Matchbox's initial position.</param>
        /// <param name="rotation">Matchbox's initial rotation.</param>
	public MatchBox(Texture2D matchBoxTexture, Texture2D matchBoxShadowTexture, Texture2D matchBoxInsideTexture, Texture2D matchBoxInsideShadowTexture, Texture2D matchBoxInsideShadowSmallTexture, Texture2D matchTexture, Texture2D matchShadowTexture, World world, Vector2 position, float rotation)
	    {
		    // Store parameters.

		    this.matchBoxTexture = matchBoxTexture;
		    this.matchBoxShadowTexture = matchBoxShadowTexture;
		    this.matchBoxInsideTexture = matchBoxInsideTexture;
		    this.matchBoxInsideShadowTexture = matchBoxInsideShadowTexture;
		    this.matchBoxInsideShadowSmallTexture = matchBoxInsideShadowSmallTexture;
		    this.matchTexture = matchTexture;
		    this.matchShadowTexture = matchShadowTexture;
		    this.world = world;
		    this.position = position;
		    this.rotation = rotation;

		    this.touchState = TouchLocationState.Invalid;

            insideBoxOpenY = matchBoxTexture.Height / 2;
            insideBoxClosedY = insideBoxOpenY - matchBoxInsideTexture.Height;

            this.ongoingTransition = TransitionType.None;
            // Starts closed, so the initial open offset is 40 pixels.
            this.transitionPosition = 1.0f;

            this.boxOpenOffset = new Vector2(0.0f, 40.0f * transitionPosition);

		    // Physics creation.

		    areaBody = BodyFactory.CreateRectangle(world, Global.ToMeter(matchBoxTexture.Width), Global.ToMeter(matchBoxTexture.Height + matchBoxInsideTexture.Height), 0.0f, Global.ToMeter(position));
                // The factory rectangle spans sleeve plus tray height around position and becomes
                // fixture 0, which TouchEvent tests. Fixtures are added in creation order, so the
                // sleeve below is fixture 1 and the tray fixture 2, as the draw positions at the
                // end assume.
                areaBody.Restitution = 0.1f;
                areaBody.Friction = 0.4f;
                areaBody.IsStatic = true;
                areaBody.UserData = this;

                float width = (float)matchBoxTexture.Width;
                float height = (float)matchBoxTexture.Height;

                // Sleeve is raised by half the tray height; integer division rounds an odd tray
                // height down first.
                Vector2 offset = new Vector2(0, -matchBoxInsideTexture.Height / 2);

                PolygonShape boundingBox = new PolygonShape(PolygonTools.CreateRectangle(Global.ToMeter(width) / 2.0f, Global.ToMeter(height) / 2.0f, Global.ToMeter(offset), 0.0f), 0f);
		    areaBody.CreateFixture(boundingBox);

		    width = (float)matchBoxInsideTexture.Width;
		    height = (float)matchBoxInsideTexture.Height;

		    // Tray is centered half a sleeve height below the body origin, e.g. 50 pixels for a
		    // 100-pixel sleeve.
		    offset = new Vector2(0, insideBoxOpenY);

		    PolygonShape boundingBoxInside = new PolygonShape(PolygonTools.CreateRectangle(Global.ToMeter(width) / 2.0f, Global.ToMeter(height) / 2.0f, Global.ToMeter(offset), 0.0f), 0f);
		    areaBody.CreateFixture(boundingBoxInside);

		    // Must be set before the slot loop reads the transform, or the match positions would
		    // not include the rotation.
		    areaBody.Rotation = rotation;
		    areaBody.FixedRotation = true;

		    transformedMatchPosition = new List<Vector2>();

		    for (short i = 0; i < predefMatchPosX.Count(); i++)
		    {
		        Vector2 newPosition = new Vector2(0.0f, 0.0f);		// Position relative to the body's origin.

		        // Pixel offsets go to meters so the body transform can apply, then back to pixels.
		        newPosition.X += Global.ToMeter(predefMatchPosX[i]);
		        newPosition.Y += Global.ToMeter(predefMatchPosY[i]);

		        Transform transform;

		        areaBody.GetTransform(out transform);

                // Transforms calculated via the body's transform.
                Vector2 transformedPoint = Global.ToPixel(MathUtils.Multiply(ref transform, newPosition));

		        transformedMatchPosition.Add(transformedPoint);
		    }

		    matchCount = 0;

		    // Sleeve and tray centroids in world pixels, taken from the body as it stands now.
		    outsideBoxPosition = Global.GetDrawPosition((PolygonShape)areaBody.FixtureList[1].Shape, areaBody);
		    insideBoxPosition = Global.GetDrawPosition((PolygonShape)areaBody.FixtureList[2].Shape, areaBody);
	    }
	    public void OpenBox(bool transition)
	    {
		    if (transition == true)
		    {
			    // Update continues from the current position, so reversing midway resumes rather
			    // than restarts.
			    ongoingTransition = TransitionType.Opening;
		    }
            else
            {
                // Jumping without animation sets the draw offset too, which Update only changes
                // during a transition.
                transitionPosition = 0.0f;
                boxOpenOffset.Y = 0.0f;
            }
	    } 
	    public void CloseBox(bool transition)
	    {
		    if (transition == true)
		    {
			    ongoingTransition = TransitionType.Closing;
		    }
            else
            {
                // Closed end state, the same as the constructor's start.
                transitionPosition = 1.0f;
                boxOpenOffset.Y = 40.0f;
            }
	    }
	    public void AddMatch(Random random)
	    {
		    matchCount++;
	    }
	    public void EmptyBox()
	    {
		    matchCount = 0;
	    }
	    public TouchLocationState TouchEvent(Vector2 touchPosition, TouchLocationState touchState)
	    {
		    Vector2 pointMeters = Global.ToMeter(touchPosition);

		    // Fixture 0 covers sleeve and tray; a touch outside stores Invalid, so the stored
		    // state always reflects the latest call.
		    if (areaBody.FixtureList[0].TestPoint(ref pointMeters))
		    {
			    this.touchState = touchState;
		    }
		    else
		    {
			    this.touchState = TouchLocationState.Invalid;
		    }
		    return this.touchState;
	    }
	    public TouchLocationState GetTouchState()
	    {
		    return touchState;
	    }
	    public void ResetTouchState()
	    {
		    touchState = TouchLocationState.Invalid;
	    }
	    public void Update(GameTime gameTime)
	    {	
		    // Animate the matchbox opening/closing

            float transitionMul = (float)gameTime.ElapsedGameTime.TotalMilliseconds / (float)transitionDuration;

		    switch (ongoingTransition)
		    {
			    case TransitionType.Opening:
				    transitionPosition -= transitionMul;

				    // Clamped so a long frame's overshoot never leaves the 0 to 1 range.
				    if (transitionPosition <= 0.0f)
				    {
					    ongoingTransition = TransitionType.None;
					    transitionPosition = 0.0f;
				    }
				    break;
			    case TransitionType.Closing:
				    transitionPosition += transitionMul;

				    if (transitionPosition >= 1.0f)
				    {
					    ongoingTransition = TransitionType.None;
					    transitionPosition = 1.0f;
				    }
				    break;
		    }

		    if (ongoingTransition != TransitionType.None)
		    {
			    // SmoothStep eases both ends: 0.5 gives 20 pixels, 0.25 gives 6.25.
			    boxOpenOffset.Y = MathHelper.SmoothStep(0.0f, 1.0f, transitionPosition) * 40;
		    }
	    }
	    public void Draw(SpriteBatch spriteBatch)
	    {
		    // Draw parts of the match box
		
		    // Draw the match box, which resides in the inside position, and all its shadows coming out from it.
		    // Shadow for outer.
            Rectangle shadowRectangle = matchBoxShadowTexture.Bounds;

            // Texture bounds start at Y 0, so the source starts offset + 94 rows down: closed (40)
            // starts at 134 and keeps height minus 54, open starts at 94 and keeps height minus
            // 94.
            shadowRectangle.Y += matchBoxShadowTexture.Bounds.Y + (int)boxOpenOffset.Y + 94;
            shadowRectangle.Height = matchBoxShadowTexture.Height + (int)boxOpenOffset.Y - 94;

            // The (-2, 3) nudge separates every shadow from its object; adding the open offset to
            // the tray's origin shifts the tray toward the sleeve, 40 pixels when closed.
            spriteBatch.Draw(matchBoxShadowTexture, insideBoxPosition + new Vector2(-2.0f, 3.0f), shadowRectangle,
                    Color.White, areaBody.Rotation, Global.GetTextureCentroid(matchBoxShadowTexture) - new Vector2(0.0f, 54.0f),
                    1.0f, SpriteEffects.None, 0.38f);

		    // Inner box and its shadow.
            spriteBatch.Draw(matchBoxInsideTexture, insideBoxPosition, matchBoxInsideTexture.Bounds,
                    Color.White, areaBody.Rotation,
                    Global.GetTextureCentroid(matchBoxInsideTexture) + boxOpenOffset,
                    1.0f, SpriteEffects.None, 0.37f);

            shadowRectangle = matchBoxInsideShadowSmallTexture.Bounds;
            // Shortens as the tray closes: 37 pixels when fully open and none once it is 37 or
            // more pixels closed.
            shadowRectangle.Height = Math.Max(0, 37 - (int)boxOpenOffset.Y);

            spriteBatch.Draw(matchBoxInsideShadowSmallTexture, insideBoxPosition, shadowRectangle,
                    Color.White, areaBody.Rotation,
                    Global.GetTextureCentroid(matchBoxInsideShadowSmallTexture) + new Vector2(0.0f, 12.0f),
                    1.0f, SpriteEffects.None, 0.351f);

		    // Slots wrap after 13: the 14th match reuses slot 0 and is drawn over the first.
		    for (uint i = 0; i < matchCount; i++)
		    {
			    // Calculate the match texture drawing index.
			    int index = (int)(i % predefMatchPosX.Count());
			
			    // The angle adds half a turn and the slot's tilt; because the sprite is turned by
			    // pi, subtracting the offset from its origin moves matches the same way as the
			    // tray.
			    spriteBatch.Draw(matchShadowTexture, transformedMatchPosition[index] + new Vector2(-2.0f, 3.0f), matchShadowTexture.Bounds,
					    Color.White, (float)(areaBody.Rotation - Math.PI + Global.DegreesToRadians(predefMatchRota[index])), Global.GetTextureCentroid(matchShadowTexture) - boxOpenOffset,
					    1.0f, SpriteEffects.None, 0.361f);
			
			    spriteBatch.Draw(matchTexture, transformedMatchPosition[index], matchTexture.Bounds,
					    Color.White, (float)(areaBody.Rotation - Math.PI + Global.DegreesToRadians(predefMatchRota[index])), Global.GetTextureCentroid(matchTexture) - boxOpenOffset,
					    1.0f, SpriteEffects.None, 0.36f);
		    }

            // Outer shadow drops its last 17 pixel rows.
            shadowRectangle = matchBoxShadowTexture.Bounds;
            shadowRectangle.Height -= 17;

		    // Draw the outer box's shadow.
            spriteBatch.Draw(matchBoxShadowTexture, outsideBoxPosition + new Vector2(-2.0f, 3.0f), shadowRectangle,
					Color.White, areaBody.Rotation, Global.GetTextureCentroid(matchBoxShadowTexture),
					1.0f, SpriteEffects.None, 0.39f);

		    // Draw the outer box.
            spriteBatch.Draw(matchBoxTexture, outsideBoxPosition, matchBoxTexture.Bounds,
                    Color.White, areaBody.Rotation, Global.GetTextureCentroid(matchBoxTexture),
                    1.0f, SpriteEffects.None, 0.34f);
	    }

        #endregion
    }
}
