/*
 * Builds and draws the fixed pieces of a gameplay level, each chosen by the integer type, as
 * static Farseer bodies. After the caller sets x, y, width, rotation and type, initObject does
 * four things: it picks friction, restitution and size for the type; it loads extra textures for
 * the pencil and ashtray; it builds the body; and it stores itself as the body's user data. The
 * body is a set of fixtures for the pencil, types 3 and 4 and the ashtray, an ellipse for the
 * sulphur pile, circles for types 8 and 9, and a rectangle otherwise. Later, SetWidth stretches
 * the pencil's fixtures in place, uu_ChangeState cycles the up-down button and toggles its
 * collision, Draw renders each type from the body's position and rotation, and Remove takes the
 * body out of the shared world.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;

namespace MatchRemoveGame2NameSpace.Screens.GamePlayScreen
{
    /// <summary>
    /// x, y and width are in the same units as texture sizes, and every value handed to Farseer
    /// passes through Global.ToMeter first.
    /// </summary>
    public class StaticObject
    {
        /// <summary>
        /// Created by initObject; Draw, SetWidth, uu_ChangeState and Remove all read it, so
        /// initObject must run before any of them.
        /// </summary>
        Body body;
        /// <summary>
        /// Read by initObject for the body's starting position; Draw for type 7 also builds its
        /// label from x and y, which do not follow the body afterwards.
        /// </summary>
        public float x { get; set; }
        public float y { get; set; }
        /// <summary>
        /// For types 5, 6, 8, 9 and 10 initObject replaces this with a texture-based value, and for
        /// type 2 with 1; for the pencil it holds the current length, kept within 150 to 365 by
        /// SetWidth.
        /// </summary>
        public float width { get; set; }
        public float rotation { get; set; }
        public float bounce { get; set; }
        /// <summary>
        /// Selects shape, physics values, textures and draw path; type 10 is handled too, the same
        /// way as 8 and 9 in the switch but with a rectangle body.
        /// </summary>
        public int type { get; set; }
        Texture2D texture;
        Texture2D shadowTexture;
        /// <summary>
        /// Tip, middle and eraser sprites in that order; loaded only for type 1, as is the matching
        /// shadow array.
        /// </summary>
        Texture2D[] pencilTexture;
        Texture2D[] pencilShadowTexture;
        /// <summary>
        /// For type 7 this is the whole objectTexture array, and its entries 0 to 3 act as the
        /// button's frames.
        /// </summary>
        Texture2D[] uu_buttonTexture;
        Texture2D cigaretAshTexture;
        World world;
        Random random;
        /// <summary>
        /// Used as the draw origin of the ash sprite, so it is fixed per instance once initObject
        /// picks it.
        /// </summary>
        Vector2 cigaretAshPosition;
        /// <summary>
        /// Loops through 0 to 5 via uu_ChangeState; Draw shows frame 3 for any state above 3.
        /// </summary>
        int uu_buttonState { get; set; }
        public StaticObject()
        {
        }
        /// <summary>
        /// Must be called once, after type, x, y, width and rotation are set; objectTexture is
        /// indexed by type for every type, and objectShadowTexture for every type except 1 and 7,
        /// so each needs an entry there.
        /// </summary>
        public void initObject(World worldRef, Texture2D[] objectTexture, Texture2D[] objectShadowTexture, ContentManager content)
        {
            //assign static object：0 hole,
            //    1.pencil, 2.stick, 3.stick 2,
            //    4.match frame, 5.pileOfSulphur, 6.ashtray,
            //    7.up down button, 8.sphere, 9. matchBox
            world = worldRef;
            // Defaults used by the rectangle fallback when a type does not override them; the
            // multi-fixture types set their own values per fixture.
            float height = 1;
            float friction = 0.5f;
            float restitution = 0.5f;
            switch (type)
            {
                case 0:
                    friction = 8;
                    restitution = 0.7f;
                    shadowTexture = objectShadowTexture[type];
                    // Height comes from the texture minus a small margin, while width stays as the
                    // caller set it.
                    height = objectTexture[type].Height - 4;
                    break;
                case 1:
                    pencilTexture = new Texture2D[3];
                    pencilTexture[0] = content.Load<Texture2D>("graphics/pencil_tip");
                    pencilTexture[1] = content.Load<Texture2D>("graphics/pencil");
                    pencilTexture[2] = content.Load<Texture2D>("graphics/pencil_eraser");
                    pencilShadowTexture = new Texture2D[3];
                    pencilShadowTexture[0] = content.Load<Texture2D>("graphics/pencil_tip_shadow");
                    pencilShadowTexture[1] = content.Load<Texture2D>("graphics/pencil_shadow");
                    pencilShadowTexture[2] = content.Load<Texture2D>("graphics/pencil_eraser_shadow");
                    height = pencilTexture[1].Height - 4;
                    break;
                case 2:
                    // A null shadow is accepted only for this type; Draw then skips the shadow and
                    // uses a fixed origin.
                    if (objectShadowTexture[type] != null)
                    {
                        shadowTexture = objectShadowTexture[type];
                    }
                    friction = 0.2f;
                    restitution = 0.5f;
                    // With height left at its default, the stick's collision box becomes 1 by 1
                    // before ToMeter, while its sprite is still drawn at full size.
                    width = 1;
                    break;
                case 3:
                    shadowTexture = objectShadowTexture[type];
                    height = objectTexture[type].Height - 20;
                    break;
                case 4:
                    shadowTexture = objectShadowTexture[type];
                    height = objectTexture[type].Height - 20;
                    break;
                case 5:
                    friction = 50;
                    restitution = 0;
                    shadowTexture = objectShadowTexture[type];
                    height = objectTexture[type].Height - 40;
                    width = objectTexture[type].Width - 40;
                    break;
                case 6:
                    friction = 10;
                    restitution = 0.05f;
                    shadowTexture = objectShadowTexture[type];
                    height = objectTexture[type].Height - 40;
                    width = objectTexture[type].Width - 40;
                    cigaretAshTexture = content.Load<Texture2D>("graphics/cigaret_ash");
                    //随机烟灰位置，并设置为碰撞匹配后不能改变
                    random = new Random();
                    // Offset from the tray's centroid: Random.Next(30) yields 0 to 29, so x gains
                    // 0 to 29 and y gains 15 down to -14.
                    cigaretAshPosition = Global.GetTextureCentroid(objectTexture[type]) + new Vector2(random.Next(30), 15 - random.Next(30));
                    break;
                case 7:
                    friction = 10;
                    restitution = 0.05f;
                    // The button is square: its height copies the caller's width.
                    height = width;
                    uu_buttonState = 0;
                    break;
                case 8:
                    // For 8 and 9 the width set here becomes the circle's diameter below.
                    height = objectTexture[type].Height;
                    width = objectTexture[type].Width;
                    shadowTexture = objectShadowTexture[type];
                    break;
                case 9:
                    height = objectTexture[type].Height;
                    width = objectTexture[type].Width;
                    shadowTexture = objectShadowTexture[type];
                    break;
                case 10:
                    height = objectTexture[type].Height;
                    width = objectTexture[type].Width;
                    shadowTexture = objectShadowTexture[type];
                    break;
            }

            //create body
            #region Farseer
            if (type == 1)
            {
                // Fixtures are added in a fixed order (tip 0, middle 1, back 2, eraser 3) that
                // SetWidth depends on, and are laid out along x for the longest pencil, centred on
                // the body.
                body = BodyFactory.CreateBody(world, Global.ToMeter(new Vector2(x, y)), this);

                //笔尖
                Vertices tipvertices = new Vertices(new[] { Global.ToMeter(new Vector2(-183, 0)), Global.ToMeter(new Vector2(-125, -10)), Global.ToMeter(new Vector2(-125, 10)) });
                // Triangle whose point sits 183 units left of the body centre and whose base meets
                // the middle at -125.
                PolygonShape tipshape = new PolygonShape(tipvertices, 0);
                Fixture tipFixture = body.CreateFixture(tipshape);
                tipFixture.Restitution = 0.2f;
                tipFixture.Friction = 0.3f;   
                //填充
                PolygonShape middleshape = new PolygonShape(PolygonTools.CreateRectangle((Global.ToMeter(250) / 2), (Global.ToMeter(20) / 2), Global.ToMeter(new Vector2(0, 0)), 0f), 0f);
                Fixture middleFixture = body.CreateFixture(middleshape);
                middleFixture.Restitution = 0.2f;
                middleFixture.Friction = 0.3f;
                //去尾
                PolygonShape backshape = new PolygonShape(PolygonTools.CreateRectangle((Global.ToMeter(40) / 2), (Global.ToMeter(20) / 2), Global.ToMeter(new Vector2(145, 0)), 0f), 0f);
                Fixture backFixture = body.CreateFixture(backshape);
                backFixture.Restitution = 0.4f;
                backFixture.Friction = 0.01f;
                //橡皮擦
                PolygonShape eraserShape = new PolygonShape(PolygonTools.CreateRectangle((Global.ToMeter(14) / 2), (Global.ToMeter(18) / 2), Global.ToMeter(new Vector2(170, 0)), 0f), 0f);
                Fixture eraserFixture = body.CreateFixture(eraserShape);
                eraserFixture.Restitution = 0.8f;
                eraserFixture.Friction = 8f;
                //设置长度前必须调到初识宽度
                float _width = width;
                width = 365;
                // Because the fixtures were built at 365, SetWidth measures from that: a requested
                // 250 moves the tip 57.5 right, the back and eraser 57.5 left, and scales the
                // middle by 135/250.
                SetWidth(_width);
            }
            //火柴堆 类型3和4
            else if (type == 3 || type == 4)
            {
                // Four fixtures: a circle at x -100, a 196-long bar, a thin 9 by 48 plate at x 91,
                // and a four-sided piece spanning x 77 to 118.
                body = BodyFactory.CreateBody(world, Global.ToMeter(new Vector2(x, y)), this);
                //first fixture is for objectShape
                CircleShape objectShape = new CircleShape(Global.ToMeter(39) / 2 /*center just draw but not collision*/, 0);
                objectShape.Position = Global.ToMeter(new Vector2(-100, 0));
                Fixture objectFixture = body.CreateFixture(objectShape);
                objectFixture.Friction = 0.01f;
                objectFixture.Restitution = 0.5f;
                //second fixture is for collision shape1
                PolygonShape collisionShape1 = new PolygonShape(PolygonTools.CreateRectangle((Global.ToMeter(196) / 2), (Global.ToMeter(39) / 2), Global.ToMeter(new Vector2(-2, 0)), 0f), 0f);
                Fixture collisionFixture1 = body.CreateFixture(collisionShape1);
                collisionFixture1.Friction = 0.01f;
                collisionFixture1.Restitution = 0.5f;
                //collision shape2
                PolygonShape collisionShape2 = new PolygonShape(PolygonTools.CreateRectangle((Global.ToMeter(9) / 2), (Global.ToMeter(48) / 2), Global.ToMeter(new Vector2(91, 0)), 0f), 0f);
                body.CreateFixture(collisionShape2);
                collisionFixture1.Friction = 0.01f;
                collisionFixture1.Restitution = 0.5f;
                //collision shape3
                Vertices tipvertices = new Vertices(new[] { Global.ToMeter(new Vector2(77, -14)), Global.ToMeter(new Vector2(118, -16)), Global.ToMeter(new Vector2(118, 16)), Global.ToMeter(new Vector2(77, 14)) });
                PolygonShape tipshape = new PolygonShape(tipvertices, 0);
                Fixture tipFixture = body.CreateFixture(tipshape);
                tipFixture.Restitution = 0.2f;
                tipFixture.Friction = 0.5f;
          
            }
            //硫磺堆
            else if (type == 5)
            {
                body = BodyFactory.CreateBody(world, Global.ToMeter(new Vector2(x, y)), this);
                // Ellipse with x radius 45 and y radius 30, approximated by 8 edges, independent
                // of the texture size.
                PolygonShape shape = new PolygonShape(PolygonTools.CreateEllipse(Global.ToMeter(45), Global.ToMeter(30), 8), 0);
                body.CreateFixture(shape);
                // The handler decides per contact whether a match passes through; Remove detaches
                // the same method.
                body.OnCollision += new OnCollisionEventHandler(PileOfSulphur_OnCollision);
                // Applies the type 5 values from the switch to the fixture just created.
                body.Restitution = restitution;
                body.Friction = friction;
            }
            //烟灰缸
            else if (type == 6)
            {
                // Two convex polygons, one spanning x -45 to 53 and one spanning 38 to 77, overlap
                // to give the tray's outline.
                Vector2[] cylinderPoints = new Vector2[] { Global.ToMeter(new Vector2(-45, -3)), Global.ToMeter(new Vector2(-38, -9)),
                                                    Global.ToMeter(new Vector2(0, -8)), Global.ToMeter(new Vector2(53, 5)),
                                                    Global.ToMeter(new Vector2(-2, 17)), Global.ToMeter(new Vector2(-37, 16)),
                                                    Global.ToMeter(new Vector2(-45, 11))};
                body = BodyFactory.CreateBody(world, Global.ToMeter(new Vector2(x, y)), this);

                Vertices cylinder = new Vertices(cylinderPoints);
                PolygonShape cyShape = new PolygonShape(cylinder, 0);
                Fixture cyFixture = body.CreateFixture(cyShape);
                cyFixture.Restitution = 0.08f;
                cyFixture.Friction = 0.3f;

                Vertices topcylinder = new Vertices(new[] { Global.ToMeter(new Vector2(38, 5)), Global.ToMeter(new Vector2(51, -8)), Global.ToMeter(new Vector2(77, -8)), Global.ToMeter(new Vector2(77, 17)), Global.ToMeter(new Vector2(52, 18)) });
                PolygonShape topShape = new PolygonShape(topcylinder, 0);
                Fixture topFixture = body.CreateFixture(topShape);
                topFixture.Restitution = 0.08f;
                topFixture.Friction = 0.3f;


            }
            //修正后自身大小就是圆的大小
            else if (type == 8)
            {
                //the third parameter is default mass, is not useful here since it's static
                float rad = Global.ToMeter(width / 2);
                // Radius is half the texture width picked in the switch, so the circle's diameter
                // matches the sprite.
                body = BodyFactory.CreateCircle(world, rad, 0, Global.ToMeter(new Vector2(x, y)), this);
                body.Restitution = 0.5f;
                body.Friction = 0.1f;
            }
            else if (type == 9)
            {
                //the third parameter is default mass, is not useful here since it's static
                float rad = Global.ToMeter(width / 2);
                body = BodyFactory.CreateCircle(world, rad, 0, Global.ToMeter(new Vector2(x, y)), this);
                body.Restitution = 0.5f;
                body.Friction = 0.1f;
            }
            else
            {
                // Fallback for types 0, 2, 7 and 10: a width by height box centred on (x, y) with
                // density 10, using the defaults or the switch's values.
                body = BodyFactory.CreateRectangle(world, Global.ToMeter(width), Global.ToMeter(height), 10, Global.ToMeter(new Vector2(x, y)));
                body.Restitution = restitution;
                body.Friction = friction;
            }
            #endregion

            // Every piece is static with fixed rotation, so the rotation set here is the one it
            // keeps.
            body.FixedRotation = true;
            body.BodyType = BodyType.Static;
            body.IsStatic = true;
            body.Rotation = rotation;
            // Set on every path, so the rectangle body, whose factory call takes no user data,
            // carries it as well.
            body.UserData = this;
            if (type == 7)
            {   // the up and down button don't collide
                // The button only becomes solid when uu_ChangeState enters state 3.
                body.Enabled = false;
                uu_buttonState = 0;
                uu_buttonTexture = objectTexture;
            }
            else
            {
                texture = objectTexture[type];
            }
            // Applies the world's pending changes at once rather than waiting for the next step.
            world.ProcessChanges();
        }
        public void Remove()
        {
            // The sulphur handler is unhooked before the body leaves the world.
            if (type == 5)
            {
                body.OnCollision -= new OnCollisionEventHandler(PileOfSulphur_OnCollision);
            }
            world.RemoveBody(body);
            world.ProcessChanges();
        }
        /// <summary>
        /// Contact filter for the sulphur pile: a body whose user data is exactly a Match is slowed
        /// by 10% on each call, and returning false makes Farseer ignore the contact, so matches
        /// pass through while anything else collides normally.
        /// </summary>
        bool PileOfSulphur_OnCollision(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            // GetType equality means subclasses of Match fall through to the normal collision.
            if (fixtureB.Body.UserData.GetType() == typeof (Match)) 
            {
                fixtureB.Body.LinearVelocity *= 0.9f;
                fixtureB.Body.AngularVelocity *= 0.9f;
                // Relies on the match body's fixture order, with its tip at index 1; only that
                // fixture sets the match burning.
                if (fixtureB == fixtureB.Body.FixtureList[1])   /* tip*/
                {
                    ((Match)fixtureB.Body.UserData).Burn();
                }
                return false;
            }
            return true;
        }
        //改变道具状态，减1还是加1
        public int uu_ChangeState()
        {
            // Advances through six states, 0 to 5 and back to 0, and returns the new one;
            // collision turns on when entering 3 and off when wrapping to 0, so the body is solid
            // in states 3, 4 and 5.
            if (uu_buttonState != 2 && uu_buttonState != 5)
            {
                uu_buttonState += 1;
                return uu_buttonState;
            }
            else if (uu_buttonState == 2)
            {
                uu_buttonState += 1;
                body.Enabled = true;
                return uu_buttonState;
            }
            else
            {
                uu_buttonState = 0;
                body.Enabled = false;
                return uu_buttonState;
            }
        }

        /// <summary>
        /// Stretches the pencil without rebuilding it: the tip moves by half the change one way,
        /// back and eraser by half the other, and the middle is scaled in x about the body centre
        /// so its length becomes objectWidth - 115.
        /// </summary>
        public void SetWidth(float objectWidth)
        {
            if (type == 1)
            {
                // Clamping to 150 to 365 also keeps width - 115 at least 35, so the scale divisor
                // below is never zero.
                if (objectWidth < 150)
                {
                    objectWidth = 150;
                }
                if (objectWidth > 365)
                {
                    objectWidth = 365;
                }
                if (width != objectWidth)
                {
                    Vector2 move = Vector2.Zero;
                    // Negative half of the change: shrinking from 365 to 250 gives +57.5, pulling
                    // the left-hand tip toward the centre.
                    move.X = Global.ToMeter((objectWidth - width) / -2);
                    ((PolygonShape)body.FixtureList[0].Shape).Vertices.Translate(ref move);
                    // Back and eraser move by the opposite half, so the two ends close in
                    // symmetrically.
                    move.X = Global.ToMeter((objectWidth - width) / 2);
                    ((PolygonShape)body.FixtureList[2].Shape).Vertices.Translate(ref move);
                    move.X = Global.ToMeter((objectWidth - width) / 2);
                    ((PolygonShape)body.FixtureList[3].Shape).Vertices.Translate(ref move);
                    // Ratio of new to old middle length; from 365 to 250 it is 135/250 = 0.54.
                    float scaleX = (objectWidth - 115) / (width - 115);
                    Vector2 scale = new Vector2(scaleX, 1);
                    ((PolygonShape)body.FixtureList[1].Shape).Vertices.Scale(ref scale);
                    // Stored only after the shapes change, since every offset above is measured
                    // from the old width.
                    width = objectWidth;
                }
            }
            // Runs for every type, so for non-pencils this call only applies pending world
            // changes.
            world.ProcessChanges();
        }
        /// <summary>
        /// Everything is drawn at the body's position and rotation; shadows are offset by a few
        /// units and drawn at layer depth 0.6, against 0.59 for the sprite itself.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            Vector2 scale = new Vector2(1);
            // Three separate pieces let the length vary: tip and eraser keep their full sprites
            // with origins shifted by half the trimmed length, and the middle is cropped from the
            // left of its texture.
            if (type == 1)
            {
                spriteBatch.Draw(
                    pencilShadowTexture[0],
                    Global.GetBodyDrawPosition(body) + new Vector2(-6, 8),
                    pencilShadowTexture[0].Bounds,
                    Color.White,
                    body.Rotation,
                    Global.GetTextureCentroid(pencilShadowTexture[0])
                        + new Vector2(155 - (int)(((365 - width) / 2)), 0),
                    1f,
                    SpriteEffects.None,
                    0.6f);
                spriteBatch.Draw(
                    pencilShadowTexture[1],
                    Global.GetBodyDrawPosition(body) + new Vector2(-6, 8),
                    new Rectangle((int)(365 - width), 0, (int)(Math.Ceiling(width) - 116), pencilShadowTexture[1].Height),
                    Color.White,
                    body.Rotation,
                    new Vector2(125 - (int)((365 - width) / 2), pencilShadowTexture[1].Height / 2 + 0.5f),
                    1f,
                    SpriteEffects.None,
                    0.6f);
                spriteBatch.Draw(
                    pencilShadowTexture[2],
                    Global.GetBodyDrawPosition(body) + new Vector2(-6, 8),
                    pencilShadowTexture[2].Bounds,
                    Color.White,
                    body.Rotation,
                    Global.GetTextureCentroid(pencilShadowTexture[2])
                        + new Vector2(-151 + (int)((366 - width) / 2), 0),
                    1f,
                    SpriteEffects.None,
                    0.6f);
                // The origin shifts by 155 minus the half-trim, which puts the tip at the left end
                // of the shortened pencil.
                spriteBatch.Draw(
                    pencilTexture[0],
                    Global.GetBodyDrawPosition(body),
                    pencilTexture[0].Bounds,
                    Color.White,
                    body.Rotation,
                    Global.GetTextureCentroid(pencilTexture[0])
                        + new Vector2(155 - (int)(((365 - width) / 2)), 0),
                    1f,
                    SpriteEffects.None,
                    0.59f);
                // The source starts at 365 - width and is width - 115 wide, so at 250 only the
                // right 135 columns show; the origin x drops from 125 to 68 ((int)57.5 = 57) to
                // keep the crop centred.
                spriteBatch.Draw(
                    pencilTexture[1],
                    Global.GetBodyDrawPosition(body),
                    new Rectangle((int)(365 - width), 0, (int)(width - 115), pencilTexture[1].Height),
                    Color.White,
                    body.Rotation,
                    new Vector2(125 - (int)((365 - width) / 2), pencilTexture[1].Height / 2),
                    1f,
                    SpriteEffects.None,
                    0.59f);
                // -150 plus the half-trim mirrors the tip's origin for the right end.
                spriteBatch.Draw(
                    pencilTexture[2],
                    Global.GetBodyDrawPosition(body),
                    pencilTexture[2].Bounds,
                    Color.White,
                    body.Rotation,
                    Global.GetTextureCentroid(pencilTexture[2])
                        + new Vector2(-150 + (int)((365 - width) / 2), 0),
                    1f,
                    SpriteEffects.None,
                    0.59f);
            }
            else if (type == 2)
            {
                // Without a shadow the stick uses a fixed origin of (24, 9) and is drawn at the
                // shadow's depth of 0.6.
                if (shadowTexture != null)
                {
                    spriteBatch.Draw(
                        shadowTexture,
                        Global.GetBodyDrawPosition(body) + new Vector2(-6, 8),
                        shadowTexture.Bounds,
                        Color.White,
                        body.Rotation,
                        Global.GetTextureCentroid(shadowTexture),
                        scale,
                        SpriteEffects.None,
                        0.6f);
                    spriteBatch.Draw(
                        texture,
                        Global.GetBodyDrawPosition(body),
                        texture.Bounds,
                        Color.White,
                        body.Rotation,
                        Global.GetTextureCentroid(texture),
                        scale,
                        SpriteEffects.None,
                        0.59f);
                }
                else
                {
                    spriteBatch.Draw(
                        texture,
                        Global.GetBodyDrawPosition(body),
                        texture.Bounds,
                        Color.White,
                        body.Rotation,
                        new Vector2(24, 9),
                        scale,
                        SpriteEffects.None,
                        0.6f);
                 }
            }
            else if (type == 5)
            {
                // The sulphur pile has no shadow pass and is drawn at depth 0.8.
                spriteBatch.Draw(
                    texture,
                    Global.GetBodyDrawPosition(body),
                    texture.Bounds,
                    Color.White,
                    body.Rotation,
                    Global.GetTextureCentroid(texture),
                    scale,
                    SpriteEffects.None,
                    0.8f);
            }
            else if (type == 6)
            {
                // The shadow's origin comes from the tray texture's centroid minus (15, 10), not
                // from the shadow texture's own centroid.
                spriteBatch.Draw(
                    shadowTexture,
                    Global.GetBodyDrawPosition(body) + new Vector2(-5, 5),
                    shadowTexture.Bounds,
                    Color.White,
                    body.Rotation,
                    Global.GetTextureCentroid(texture) - new Vector2(15, 10),
                    scale,
                    SpriteEffects.None,
                    0.6f);
                spriteBatch.Draw(
                    texture,
                    Global.GetBodyDrawPosition(body),
                    texture.Bounds,
                    Color.White,
                    body.Rotation,
                    Global.GetTextureCentroid(texture),
                    scale,
                    SpriteEffects.None,
                    0.59f);
                // Drawn with the tray's bounds as its source rectangle and the random origin from
                // initObject at depth 0.81, so the ash stays at the same spot on the tray every
                // frame.
                spriteBatch.Draw(
                    cigaretAshTexture,
                    Global.GetBodyDrawPosition(body),
                    texture.Bounds,
                    Color.White,
                    body.Rotation,
                    cigaretAshPosition,
                    scale,
                    SpriteEffects.None,
                    0.81f);
            }
            else if (type == 7)
            {
                SpriteFont font = GameplayScreen.numberFont;
                // For x = 96 and y = 202, (202 % 5) + 50 = 52 and 96 / 48 + 21 = 23, giving 52-23.
                String s = ((int)((y % 5) + 50)).ToString() + "-" + ((int)(x / 48 + 21)).ToString();
                int _state = uu_buttonState;
                if (_state > 3)
                {
                    _state = 3;
                }
                texture = uu_buttonTexture[_state];
                // A frame may be null; the label is still drawn.
                if (texture != null)
                {
                    spriteBatch.Draw(
                        texture,
                        Global.GetBodyDrawPosition(body),
                        texture.Bounds,
                        Color.White,
                        body.Rotation,
                        Global.GetTextureCentroid(texture),
                        scale,
                        SpriteEffects.None,
                        0.8f);
                }
                spriteBatch.DrawString(
                    font,
                    s,
                    Global.GetBodyDrawPosition(body) - new Vector2(20, 9),
                    Color.Gray,
                    0,
                    Vector2.Zero,
                    0.8f,
                    SpriteEffects.None,
                    0.79f);
                // Near the left edge (draw X below 50) an extra frame-0 button is drawn 56 units
                // further left, labelled with the column number one lower.
                if (Global.GetBodyDrawPosition(body).X < 50 && uu_buttonTexture[0] != null)
                {
                    spriteBatch.Draw(
                        uu_buttonTexture[0],
                        Global.GetBodyDrawPosition(body) - new Vector2(56, 0),
                        texture.Bounds,
                        Color.White,
                        body.Rotation,
                        Global.GetTextureCentroid(texture),
                        scale,
                        SpriteEffects.None,
                        0.8f);
                    s = ((int)((y % 5) + 50)).ToString() + "-" + ((int)(x / 48 + 20)).ToString();
                    spriteBatch.DrawString(
                        font,
                        s,
                        Global.GetBodyDrawPosition(body) - new Vector2(76, 9),
                        Color.Gray,
                        0,
                        Vector2.Zero,
                        0.8f,
                        SpriteEffects.None,
                        0.79f);
                }
                // Mirror case for the right edge: above 450, an extra button 56 units to the right
                // with the column number one higher.
                if (Global.GetBodyDrawPosition(body).X > 450 && uu_buttonTexture[0] != null)
                {
                    spriteBatch.Draw(
                        uu_buttonTexture[0],
                        Global.GetBodyDrawPosition(body) + new Vector2(56, 0),
                        texture.Bounds,
                        Color.White,
                        body.Rotation,
                        Global.GetTextureCentroid(texture),
                        scale,
                        SpriteEffects.None,
                        0.8f);
                    s = ((int)((y % 5) + 50)).ToString() + "-" + ((int)(x / 48 + 22)).ToString();
                    spriteBatch.DrawString(
                        font,
                        s,
                        Global.GetBodyDrawPosition(body) - new Vector2(-36, 9),
                        Color.Gray,
                        0,
                        Vector2.Zero,
                        0.8f,
                        SpriteEffects.None,
                        0.79f);
                }
            }
            else
            {
                // Types 0, 3, 4, 8, 9 and 10 share this shadow-plus-sprite pass with a smaller
                // (-2, 3) shadow offset; each of them gets a shadow texture in initObject.
                spriteBatch.Draw(
                    shadowTexture,
                    Global.GetBodyDrawPosition(body) + new Vector2(-2, 3),
                    shadowTexture.Bounds,
                    Color.White,
                    body.Rotation,
                    Global.GetTextureCentroid(shadowTexture),
                    scale,
                    SpriteEffects.None,
                    0.6f);
                spriteBatch.Draw(
                    texture,
                    Global.GetBodyDrawPosition(body),
                    texture.Bounds,
                    Color.White,
                    body.Rotation,
                    Global.GetTextureCentroid(texture),
                    scale,
                    SpriteEffects.None,
                    0.59f);
            }
        }
    }
}
