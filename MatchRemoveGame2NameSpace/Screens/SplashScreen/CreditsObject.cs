/*
 * Builds one falling decorative object: a textured sprite backed by a Farseer physics body whose
 * collision shapes are sized from the loaded artwork. A caller constructs it with a GraphicsDevice
 * and calls InitializeGraphics, which records the type and size, loads textures and derives width
 * and height. Only then may it call InitializePhysics, which reads those values to build fixtures
 * and places a dynamic body in the given world. Each frame Draw puts the shadow and sprite at the
 * body's position and rotation, and IsOutOfSight tells the caller when the body has left the play
 * area. Remove takes the body out of the world and frees a glyph's texture; after it the
 * body-dependent methods do nothing, which IsRemoved reports.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Common;
using FarseerPhysics.Collision.Shapes;

namespace MatchRemoveGame2NameSpace.Screens.SplashScreen
{
    public class CreditsObject
    {
        /// <summary>
        /// Kept from InitializePhysics so Remove can take the body out of the same world it was
        /// created in.
        /// </summary>
        private World world;
        /// <summary>
        /// Null before InitializePhysics and after Remove; Draw, IsOutOfSight, SetAngularVelocity,
        /// SetPosition and Remove all check for null first, and IsRemoved is just that check.
        /// </summary>
        private Body body;

        // Graphics
        private Texture2D[] texture;
        /// <summary>
        /// Index 0 of texture and shadowTexture is the main sprite and its shadow. The pencil fills
        /// indices 0 to 2 of both with tip, shaft and eraser. Diamond and Renlevan use texture
        /// index 1 as an overlay. Glyphs store null as their shadow so Draw skips it.
        /// </summary>
        private Texture2D[] shadowTexture;
        /// <summary>
        /// Used only to pick one of the six dice faces.
        /// </summary>
        private Random random = new Random();
        /// <summary>
        /// Extra pixels above a glyph for its accent mark, from GlyphUmlautHeight; it keeps its
        /// constructor value of zero unless a glyph is loaded, so the offset Draw adds with it
        /// vanishes for other types.
        /// </summary>
        private float umlautHeight;

        // Glyph
        public enum Size { Small, Medium, Big, None };
        /// <summary>
        /// Chooses both the textures InitializeGraphics loads and the fixtures InitializePhysics
        /// builds; None has a case in neither switch.
        /// </summary>
        public enum Type { Match, Eraser, Pencil, Tube1, Tube2, Bullet, Bug, Dice, Chip1, Chip2, Diamond, FarseerLogo, Renlevan, Glyph, None };
        private float x { get; set; }
        private float y { get; set; }
        /// <summary>
        /// Collision width in pixels, set by InitializeGraphics: the texture width for most types,
        /// the clamped param for the pencil, and a scaled, trimmed width for glyphs.
        /// </summary>
        private float width { get; set; }
        /// <summary>
        /// Assigned only for glyphs; the other types read texture[0].Height directly when sizing
        /// their bodies.
        /// </summary>
        private float height { get; set; }
        private float rotation { get; set; }
        private float bounce { get; set; }
        private float friction { get; set; }
        private float density { get; set; }

        private Type type { get; set; }
        private Size size { get; set; }
        /// <summary>
        /// Draw scale for the sprite and its shadow. Only Small glyphs (0.42) and Medium glyphs
        /// (0.75) set it, so every other object draws at the initial 1.
        /// </summary>
        private float scale = 1f;

        /// <summary>
        /// Needed only to load glyph textures through Global.LoadTextureStream; every other type
        /// loads through the ContentManager.
        /// </summary>
        private GraphicsDevice graphicsDevice;

        /*
         * Constructor
         */
        public CreditsObject(GraphicsDevice gd)
        {
            graphicsDevice = gd;
            // Zero keeps non-glyph objects from picking up an accent offset in Draw.
            umlautHeight = 0;
        }

        /*
         * Initializes graphics
         */
        public void InitializeGraphics(ContentManager content, Type type, Size size, char glyph, float param)
        {
            // Stored so that InitializePhysics, Draw and Remove can branch on them later.
            this.type = type;
            this.size = size;

            // Each case allocates texture and shadowTexture and sets width. The array lengths must
            // cover the indices Draw reads for that type: three for the pencil, and a second
            // texture slot for the overlay types.
            switch (type)
            {
                case Type.Match:
                    // Big selects the large match art; any other size, including None, falls back
                    // to the normal one.
                    if (size == Size.Big)
                    {
                        texture = new Texture2D[1];
                        shadowTexture = new Texture2D[1];
                        texture[0] = content.Load<Texture2D>("graphics/match_large");
                        shadowTexture[0] = content.Load<Texture2D>("graphics/match_large_shadow");
                        width = texture[0].Width;
                    }
                    else
                    {
                        texture = new Texture2D[1];
                        shadowTexture = new Texture2D[1];
                        texture[0] = content.Load<Texture2D>("graphics/match_normal");
                        shadowTexture[0] = content.Load<Texture2D>("graphics/match_shadow");
                        width = texture[0].Width;
                    }
                    break;

                case Type.Eraser:
                    texture = new Texture2D[1];
                    shadowTexture = new Texture2D[1];
                    texture[0] = content.Load<Texture2D>("graphics/eraser");
                    shadowTexture[0] = content.Load<Texture2D>("graphics/eraser_shadow");
                    width = texture[0].Width;
                    break;

                case Type.Pencil:
                    texture = new Texture2D[3];
                    shadowTexture = new Texture2D[3];
                    texture[0] = content.Load<Texture2D>("graphics/pencil_tip");
                    texture[1] = content.Load<Texture2D>("graphics/pencil");
                    texture[2] = content.Load<Texture2D>("graphics/pencil_eraser");
                    shadowTexture[0] = content.Load<Texture2D>("graphics/pencil_tip_shadow");
                    shadowTexture[1] = content.Load<Texture2D>("graphics/pencil_shadow");
                    shadowTexture[2] = content.Load<Texture2D>("graphics/pencil_eraser_shadow");
                    // The pencil's length is the caller's param, but never less than 130 pixels.
                    // For example, param 200 gives width 200 and param 50 gives 130.
                    // InitializePhysics and Draw both fit the pencil by comparing this value with
                    // a full length of 365.
                    width = Math.Max(130, param);
                    break;

                case Type.Tube1:
                    texture = new Texture2D[1];
                    shadowTexture = new Texture2D[1];
                    texture[0] = content.Load<Texture2D>("graphics/test_tube_red");
                    shadowTexture[0] = content.Load<Texture2D>("graphics/test_tube_shadow");
                    width = texture[0].Width;
                    break;

                case Type.Tube2:
                    texture = new Texture2D[1];
                    shadowTexture = new Texture2D[1];
                    texture[0] = content.Load<Texture2D>("graphics/test_tube_cyan");
                    shadowTexture[0] = content.Load<Texture2D>("graphics/test_tube_shadow");
                    width = texture[0].Width;
                    break;

                case Type.Bullet:
                    texture = new Texture2D[1];
                    shadowTexture = new Texture2D[1];
                    texture[0] = content.Load<Texture2D>("graphics/pistol_bullet");
                    shadowTexture[0] = content.Load<Texture2D>("graphics/pistol_bullet_shadow");
                    width = texture[0].Width;
                    break;

                case Type.Bug:
                    texture = new Texture2D[1];
                    shadowTexture = new Texture2D[1];
                    texture[0] = content.Load<Texture2D>("graphics/bug/bug_frame_001");
                    shadowTexture[0] = content.Load<Texture2D>("graphics/bug/bug_shadow");
                    width = texture[0].Width;
                    break;

                case Type.Dice:
                    texture = new Texture2D[1];
                    shadowTexture = new Texture2D[1];
                    // Random.Next excludes its upper bound, so each object loads one of dice_1 to
                    // dice_6.
                    texture[0] = content.Load<Texture2D>("graphics/dice_"+ random.Next(1, 7));
                    shadowTexture[0] = content.Load<Texture2D>("graphics/dice_shadow");
                    width = texture[0].Width;
                    break;

                case Type.Chip1:
                    texture = new Texture2D[1];
                    shadowTexture = new Texture2D[1];
                    texture[0] = content.Load<Texture2D>("graphics/token_blue");
                    shadowTexture[0] = content.Load<Texture2D>("graphics/token_shadow");
                    width = texture[0].Width;
                    break;

                case Type.Chip2:
                    texture = new Texture2D[1];
                    shadowTexture = new Texture2D[1];
                    texture[0] = content.Load<Texture2D>("graphics/token_yellow");
                    shadowTexture[0] = content.Load<Texture2D>("graphics/token_shadow");
                    width = texture[0].Width;
                    break;

                case Type.Diamond:
                    texture = new Texture2D[2];
                    shadowTexture = new Texture2D[1];
                    texture[0] = content.Load<Texture2D>("graphics/diamond");
                    texture[1] = content.Load<Texture2D>("graphics/diamond_bling");
                    shadowTexture[0] = content.Load<Texture2D>("graphics/diamond_shadow");
                    width = texture[0].Width;
                    break;

                case Type.FarseerLogo:
                    // Only index 0 is loaded; index 1 stays null, and the null check in Draw skips
                    // it.
                    texture = new Texture2D[2];
                    shadowTexture = new Texture2D[1];
                    texture[0] = content.Load<Texture2D>("graphics/farseer_logo");
                    shadowTexture[0] = content.Load<Texture2D>("graphics/farseer_logo_shadow");
                    width = texture[0].Width;
                    break;

                case Type.Renlevan:
                    texture = new Texture2D[2];
                    shadowTexture = new Texture2D[1];
                    texture[0] = content.Load<Texture2D>("graphics/renlevan_splash_screen");
                    texture[1] = content.Load<Texture2D>("graphics/renlevan_splash_screen_shine");
                    shadowTexture[0] = content.Load<Texture2D>("graphics/renlevan_splash_screen_shadow");
                    width = texture[0].Width;
                    break;

                case Type.Glyph:
                    texture = new Texture2D[1];
                    shadowTexture = new Texture2D[1];

                    // Accented, punctuation and Chinese characters map to named suffixes, and any
                    // other character is used as itself, so 'A' loads
                    // glyphs/large_character_A.png.
                    string glyphFileToLoad = GlyphToFileSuffix(glyph);
                    // Worked out before the size branches. Size.None matches no branch below, so
                    // texture[0] stays null, umlautHeight is 0, and Draw skips the missing
                    // texture.
                    umlautHeight = GlyphUmlautHeight(glyph, size);

                    if (size == Size.Small)
                    {
                        texture[0] = Global.LoadTextureStream(graphicsDevice, "glyphs/large_character_" + glyphFileToLoad + ".png");
                        // Example for Small: a 100 by 120 pixel texture gives width 100 * 0.42 - 6
                        // = 36 and height 120 * 0.42 - 6 = 44.4, so the collision box is a little
                        // tighter than the drawn sprite.
                        scale = 0.42f;
                        shadowTexture[0] = null;
                        width = texture[0].Width * scale - 6;
                        height = texture[0].Height * scale - 6;
                    }
                    else if (size == Size.Medium)
                    {
	                    texture[0] = Global.LoadTextureStream(graphicsDevice, "glyphs/large_character_" + glyphFileToLoad + ".png");
                        scale = 0.75f;
                        shadowTexture[0] = null;
                        width = texture[0].Width * scale - 12;
                        height = texture[0].Height * scale - 10;
                    }
                    else if (size == Size.Big)
                    {
                        // Big does not set scale, so a fresh object draws at the initial 1, and
                        // the box is trimmed by 20 pixels of width and 16 of height.
                        texture[0] = Global.LoadTextureStream(graphicsDevice, "glyphs/large_character_" + glyphFileToLoad + ".png");
                        shadowTexture[0] = null;
                        width = texture[0].Width - 20;
                        height = texture[0].Height - 16;
                    }
                    break;
            }
        }

        
        // This function returns the file extension needed for a glyph being used in CreditsObject Glyphs
        private string GlyphToFileSuffix(char glyph)
        {
            // The result is never null: every case, including the default, assigns a suffix.
            string fileSuffix = null;
            switch (glyph)
            {
                case 'Å': fileSuffix = "AO"; break;
                case 'Ä': fileSuffix = "AE"; break;
                case 'Ö': fileSuffix = "OE"; break;
                case 'Í': fileSuffix = "I_acute"; break;
                case 'Ó': fileSuffix = "O_acute"; break;
                // Equal ones
                case '&': fileSuffix = "amp"; break;
                case '.': fileSuffix = "period"; break;
                case '-': fileSuffix = "dash"; break;
                // Complex chinese symbols
                case '設': fileSuffix = "she4-TW"; break;
                case '計': fileSuffix = "ji4-TW"; break;
                case '奇': fileSuffix = "ji1-TW"; break;
                case '趣': fileSuffix = "qu4-TW"; break;
                case '火': fileSuffix = "huo3-TW"; break;
                case '柴': fileSuffix = "chai2-TW"; break;
                case '棍': fileSuffix = "gun4-TW"; break;
                case '物': fileSuffix = "wu4-TW"; break;
                case '理': fileSuffix = "li3-TW"; break;
                case '引': fileSuffix = "yin3-TW"; break;
                case '擎': fileSuffix = "qing2-TW"; break;
                case '軟': fileSuffix = "ruan3-TW"; break;
                case '件': fileSuffix = "jian4-TW"; break;
                case '音': fileSuffix = "yin1-TW"; break;
                case '樂': fileSuffix = "yue4-TW"; break;
                case '效': fileSuffix = "xiao4-TW"; break;
                case '視': fileSuffix = "shi4-TW"; break;
                case '覺': fileSuffix = "jue2-TW"; break;
                case '您': fileSuffix = "nin2-TW"; break;
                case '已': fileSuffix = "yi3-TW"; break;
                case '完': fileSuffix = "wan2-TW"; break;
                case '成': fileSuffix = "cheng2-TW"; break;
                case '了': fileSuffix = "le5-TW"; break;
                case '本': fileSuffix = "ben3-TW"; break;
                // Simplified chinese symbols
                case '遊': fileSuffix = "you2-TW"; break;
                case '戲': fileSuffix = "xi4-TW"; break;
                case '设': fileSuffix = "she4-CN"; break;
                case '计': fileSuffix = "ji4-CN"; break;
                case '软': fileSuffix = "ruan3-CN"; break;
                case '乐': fileSuffix = "yue4-CN"; break;
                case '视': fileSuffix = "shi4-CN"; break;
                case '觉': fileSuffix = "jue2-CN"; break;
                case '游': fileSuffix = "you2-CN"; break;
                case '戏': fileSuffix = "xi4-CN"; break;

                // A character without a case becomes its own suffix, so plain letters and digits
                // need no entry.
                default: fileSuffix = glyph.ToString(); break;
            }

            return fileSuffix;
        }



        // This function returns the extra height of accented letters ("A" and "O" with umlaut or ring, "I" and "O" with acute), since they are the heigest letters used in the credit screen
        private int GlyphUmlautHeight(char glyph, Size size)
        {
            // Example: 'Ö' at Medium returns 9 and 'Í' at Big returns 20. Any other glyph, or
            // Size.None, returns 0. At every size the acute pair gets more room than the ring and
            // umlaut letters.
            int height = 0;
            if (glyph == 'Ä' || glyph == 'Å' || glyph == 'Ö')
            {
                switch (size)
                {
                    case Size.Small: height = 5; break;
                    case Size.Medium: height = 9; break;
                    case Size.Big: height = 11; break;
                    default: height = 0; break;
                }
            }
            else if (glyph == 'Ó' || glyph == 'Í')
            {
                switch (size)
                {
                    case Size.Small: height = 10; break;
                    case Size.Medium: height = 15; break;
                    case Size.Big: height = 20; break;
                    default: height = 0; break;
                }
            }
            return height;
        }   // GlyphUmlautHeight



        /*
         * Initializes physics
         */
        public void InitializePhysics(World world, Vector2 position, float rotation)
        {
            // Must run after InitializeGraphics, because type, size, width, height, umlautHeight
            // and texture[0] all come from there. Shape sizes and offsets below are written in
            // pixels about the body's origin and converted with Global.ToMeter.
            this.world = world;
            switch (type)
            {
                case Type.Match:
                    body = BodyFactory.CreateBody(world);

                    if (size == Size.Big)
                    {
                        // The stick is a rectangle shifted 4 pixels down and the round head sits
                        // near the top. With a 100-pixel-tall texture the head centre is at (100 -
                        // 8) / -2 + 5 = -41, that is, 41 pixels above the origin; integer division
                        // drops the half pixel for odd heights.
                        PolygonShape shape = new PolygonShape(PolygonTools.CreateRectangle(Global.ToMeter(width - 6) / 2,
                            Global.ToMeter(texture[0].Height - 20) / 2, Global.ToMeter(new Vector2(0, 4)), 0f), 0.71f);

                        CircleShape brightEndShape = new CircleShape(Global.ToMeter(width - 2) / 2, 2f);
                        brightEndShape.Position = Global.ToMeter(new Vector2(0, (texture[0].Height - 8) / -2 + 5));

                        // The head has friction 7 against the stick's 0.15, so the head end grips
                        // while the shaft slides. The head is also nearly three times as dense (2
                        // against 0.71).
                        Fixture stickFixture = body.CreateFixture(shape);
                        stickFixture.Restitution = 0.2f;
                        stickFixture.Friction = 0.15f;

                        Fixture bright = body.CreateFixture(brightEndShape);
                        bright.Restitution = 0.1f;
                        bright.Friction = 7.0f;
                    }
                    else
                    {
                        // The normal match trims more width than the big one (10 against 6) but
                        // less height (12 against 20). The head offset is the same, because C#
                        // integer division truncates toward zero either way round the negation.
                        PolygonShape shape = new PolygonShape(PolygonTools.CreateRectangle(Global.ToMeter(width - 10) / 2,
                            Global.ToMeter(texture[0].Height - 12) / 2, Global.ToMeter(new Vector2(0, 4)), 0f), 0.71f);

                        CircleShape brightEndShape = new CircleShape(Global.ToMeter(width - 8) / 2, 2f);
                        brightEndShape.Position = Global.ToMeter(new Vector2(0, -((texture[0].Height - 8) / 2) + 5));

                        Fixture stickFixture = body.CreateFixture(shape);
                        stickFixture.Restitution = 0.2f;
                        stickFixture.Friction = 0.15f;

                        Fixture bright = body.CreateFixture(brightEndShape);
                        bright.Restitution = 0.1f;
                        bright.Friction = 7.0f;
                    }
                    break;

                case Type.Eraser:
                    // The factory builds a centred box of the texture's size with density 1;
                    // setting Restitution and Friction on the body covers that single fixture.
                    body = BodyFactory.CreateRectangle(world, Global.ToMeter(width), Global.ToMeter(texture[0].Height), 1f);
                    body.Restitution = 0.7f;
                    body.Friction = 8.0f;

                    break;

                case Type.Pencil:
                    // The pencil is first built at its full 365-pixel length and then fitted to
                    // width. The tip is fixture 0, the shaft 1, the eraser 2 and its cap 3, in
                    // creation order, and the FixtureList indices below rely on that order.
                    body = BodyFactory.CreateBody(world);

                    /* Pencil top */
                    PolygonShape pencilTopShape = new PolygonShape(new Vertices(
                        new Vector2[] { Global.ToMeter(new Vector2(-183f, 0f)), Global.ToMeter(new Vector2(-125f, -10f)), Global.ToMeter(new Vector2(-125f, 10f)) }), 0.7f);
                    Fixture pencilTipFixture = body.CreateFixture(pencilTopShape);
                    pencilTipFixture.Restitution = 0.2f;
                    pencilTipFixture.Friction = 0.3f;

                    /* Pencil body */
                    PolygonShape pencilBodyShape = new PolygonShape(PolygonTools.CreateRectangle(Global.ToMeter(250f) / 2, Global.ToMeter(20f) / 2, Global.ToMeter(new Vector2(0, 0f)), 0f), 0.7f);
                    Fixture pencilBodyFixture = body.CreateFixture(pencilBodyShape);
                    pencilBodyFixture.Restitution = 0.2f;
                    pencilBodyFixture.Friction = 0.3f;

                    /* Pencil eraser */
                    PolygonShape pencilEraserShape = new PolygonShape(PolygonTools.CreateRectangle(Global.ToMeter(40f) / 2, Global.ToMeter(20f) / 2, Global.ToMeter(new Vector2(150 - 5, 0f)), 0f), 0.1f);
                    // The eraser band is light (density 0.1) with almost no friction, while the
                    // cap added next is bouncy (0.8) and grips hard (friction 8).
                    Fixture pencilEraserFixture = body.CreateFixture(pencilEraserShape);
                    pencilEraserFixture.Restitution = 0.4f;
                    pencilEraserFixture.Friction = 0.01f;

                    PolygonShape pencilEraserTop = new PolygonShape(PolygonTools.CreateRectangle(Global.ToMeter(14f) / 2, Global.ToMeter(18f) / 2, Global.ToMeter(new Vector2(170f, 0f)), 0f), 1f);
                    Fixture pencilEraserFixturTop = body.CreateFixture(pencilEraserTop);
                    pencilEraserFixturTop.Restitution = 0.8f;
                    pencilEraserFixturTop.Friction = 8f;

                    // Worked example for width 200. The tip moves right by (200 - 365) / -2 = 82.5
                    // pixels and now spans -100.5 to -42.5. The eraser and cap move left by 82.5,
                    // so the eraser starts at 42.5. The shaft scales by 0.34 to span -42.5 to
                    // 42.5, so the parts still meet. At width 365 nothing moves and the factor is
                    // 1.
                    Vector2 move = Vector2.Zero;
                    move.X = Global.ToMeter((width - 365) / -2);
                    ((PolygonShape)body.FixtureList[0].Shape).Vertices.Translate(ref move);

                    move.X = Global.ToMeter((width - 365) / 2);
                    ((PolygonShape)body.FixtureList[2].Shape).Vertices.Translate(ref move);

                    move.X = Global.ToMeter((width - 365) / 2);
                    ((PolygonShape)body.FixtureList[3].Shape).Vertices.Translate(ref move);

                    // 115 is 365 minus the 250-pixel shaft, so the shaft alone absorbs any change
                    // in length.
                    float factorX = (width - 115) / 250f;
                    Vector2 factorVector = new Vector2(factorX, 1);
                	((PolygonShape)body.FixtureList[1].Shape).Vertices.Scale(ref factorVector); // Stretch

                    break;

                case Type.Tube1:
                    body = BodyFactory.CreateBody(world);

                    // The tube has four parts: a circle of radius 19.5 at x = -100 for the rounded
                    // bottom, a 196 by 39 rectangle spanning -100 to 96, a taller 9 by 48 lip at x
                    // = 91, and a quad from 77 to 118 whose density of 0.05 adds almost no mass.
                    CircleShape circle = new CircleShape(Global.ToMeter(39) / 2, 0.7f);
                    circle.Position = Global.ToMeter(new Vector2(-100, 0));
                    Fixture circleFixture = body.CreateFixture(circle);
                    circleFixture.Friction = 0.01f;
                    circleFixture.Restitution = 0.5f;

                    PolygonShape tube = new PolygonShape(PolygonTools.CreateRectangle(Global.ToMeter(196) / 2, Global.ToMeter(39) / 2, Global.ToMeter(new Vector2(-2, 0)), 0f), 0.7f);
                    Fixture tubeBody = body.CreateFixture(tube);
                    tubeBody.Friction = 0.01f;
                    tubeBody.Restitution = 0.5f;

                    PolygonShape top = new PolygonShape(PolygonTools.CreateRectangle(Global.ToMeter(9) / 2, Global.ToMeter(48) / 2, Global.ToMeter(new Vector2(91, 0)), 0f), 0.7f);
                    Fixture topF = body.CreateFixture(top);
                    topF.Friction = 0.01f;
                    topF.Restitution = 0.5f;

                    PolygonShape shine = new PolygonShape(new Vertices(
                        new Vector2[] { Global.ToMeter(new Vector2(77, -14)), Global.ToMeter(new Vector2(118, -16)), Global.ToMeter(new Vector2(118, 16)), Global.ToMeter(new Vector2(77, 14)) }), 0.05f);
                    Fixture shineF = body.CreateFixture(shine);
                    shineF.Restitution = 0.2f;
                    shineF.Friction = 0.5f;
                    break;

                case Type.Tube2:
                    // Same shapes as Tube1, with only the texture differing. Variables declared in
                    // the Tube1 section are in scope for the whole switch block, so they are
                    // reassigned here rather than redeclared.
                    body = BodyFactory.CreateBody(world);

                    circle = new CircleShape(Global.ToMeter(39) / 2, 0.7f);
                    circle.Position = Global.ToMeter(new Vector2(-100, 0));
                    circleFixture = body.CreateFixture(circle);
                    circleFixture.Friction = 0.01f;
                    circleFixture.Restitution = 0.5f;

                    tube = new PolygonShape(PolygonTools.CreateRectangle(Global.ToMeter(196) / 2, Global.ToMeter(39) / 2, Global.ToMeter(new Vector2(-2, 0)), 0f), 0.7f);
                    tubeBody = body.CreateFixture(tube);
                    tubeBody.Friction = 0.01f;
                    tubeBody.Restitution = 0.5f;

                    top = new PolygonShape(PolygonTools.CreateRectangle(Global.ToMeter(9) / 2, Global.ToMeter(48) / 2, Global.ToMeter(new Vector2(91, 0)), 0f), 0.7f);
                    topF = body.CreateFixture(top);
                    topF.Friction = 0.01f;
                    topF.Restitution = 0.5f;

                    shine = new PolygonShape(new Vertices(
                        new Vector2[] { Global.ToMeter(new Vector2(77, -14)), Global.ToMeter(new Vector2(118, -16)), Global.ToMeter(new Vector2(118, 16)), Global.ToMeter(new Vector2(77, 14)) }), 0.05f);
                    shineF = body.CreateFixture(shine);
                    shineF.Restitution = 0.2f;
                    shineF.Friction = 0.5f;

                    break;

                case Type.Bullet:
                    /* Bullet polygon of handcoded vertexes */
                    body = BodyFactory.CreateBody(world);

                    // Seven vertices outline a pointed nose at x = -41 that widens to a
                    // 26-pixel-tall body ending flat at x = 40.
                    PolygonShape shape1 = new PolygonShape(new Vertices(
                        new Vector2[] { Global.ToMeter(new Vector2(-41f, 0f)), Global.ToMeter(new Vector2(-39f, -6f)), Global.ToMeter(new Vector2(-22f, -13)), Global.ToMeter(new Vector2(40f, -13)), Global.ToMeter(new Vector2(40f, 13)), Global.ToMeter(new Vector2(-22f, 13)), Global.ToMeter(new Vector2(-39f, 6f)) }), 0.8f);
                    body.CreateFixture(shape1);

                    // Set after CreateFixture so the body-wide values reach the fixture just
                    // attached.
                    body.Restitution = 0.5f;
                    body.Friction = 0.1f;

                    break;

                case Type.Bug:
                    // A circle as wide as the texture, with density 0.05, far lighter than most
                    // other objects.
                    body = BodyFactory.CreateCircle(world, Global.ToMeter(width / 2), 0.05f);
                    body.Restitution = 0.2f;
                    body.Friction = 0.5f;

                    break;

                case Type.Dice:
                    body = BodyFactory.CreateRectangle(world, Global.ToMeter(width), Global.ToMeter(texture[0].Height), 1f);
                    body.Restitution = 0.7f;
                    body.Friction = 8.0f;

                    break;

                case Type.Chip1:
                    body = BodyFactory.CreateCircle(world, Global.ToMeter(width / 2), 0.2f);
                    body.Restitution = 0.5f;
                    body.Friction = 0.1f;

                    break;

                // Same circle as Chip1; the type only picks the texture colour.
                case Type.Chip2:
                    body = BodyFactory.CreateCircle(world, Global.ToMeter(width / 2), 0.2f);
                    body.Restitution = 0.5f;
                    body.Friction = 0.1f;

                    break;

                case Type.Diamond:
                    body = BodyFactory.CreateBody(world);

                    // PolygonTools.CreateCircle with 8 vertices yields an octagon rather than a
                    // true circle, so the diamond rolls on flat sides.
                    PolygonShape diamond = new PolygonShape(PolygonTools.CreateCircle(Global.ToMeter(width / 2), 8), 0.35f);
                    Fixture diamondFixture = body.CreateFixture(diamond);
                    diamondFixture.Restitution = 0.2f;
                    diamondFixture.Friction = 0.15f;
                    break;

                case Type.FarseerLogo:
                    body = BodyFactory.CreateRectangle(world, Global.ToMeter(width), Global.ToMeter(texture[0].Height), 1f);
                    body.Restitution = 0.7f;
                    // Same box as the eraser and dice, but with friction 0.001 it slides instead
                    // of gripping.
                    body.Friction = 0.001f;

                    break;

                case Type.Renlevan:
                    body = BodyFactory.CreateBody(world);

                    CircleShape planet = new CircleShape(Global.ToMeter(width) / 2, 0.71f);
                    Fixture planetFixture = body.CreateFixture(planet);
                    // Restitution 1 makes the disc rebound from each impact with little speed
                    // lost.
                    planetFixture.Restitution = 1f;
                    planetFixture.Friction = 0.15f;

                    break;

                case Type.Glyph:
                    body = BodyFactory.CreateBody(world);

                    // The box grows by umlautHeight and its centre moves up by half of that. Its
                    // bottom edge stays put while the top grows to cover the accent. Draw shifts
                    // the texture origin by the same half, so the sprite and the box stay aligned.
                    PolygonShape glyph = new PolygonShape(PolygonTools.CreateRectangle(Global.ToMeter(width) / 2,
                        Global.ToMeter(height + umlautHeight) / 2, Global.ToMeter(new Vector2(0, -umlautHeight / 2)), 0f), 0.4f);
                    // The box uses the trimmed collision width and height from InitializeGraphics,
                    // not the full texture size.
                    Fixture glyphBodyFixture = body.CreateFixture(glyph);
                    glyphBodyFixture.Restitution = 0.5f;
                    glyphBodyFixture.Friction = 0.3f;
                    break;
            }


            // Lets code that holds only the Body reach this object.
            body.UserData = this;

            // Position arrives in pixels and is converted; rotation is passed through unchanged,
            // in radians.
            body.SetTransform(Global.ToMeter(position), rotation);
            // The body is dynamic, so gravity pulls it down into view and onto the floor.
            body.BodyType = BodyType.Dynamic;
        }



        /*
         * Removes body from world
         */
        public void Remove()
        {
            if (body != null)
            {
                // ProcessChanges applies the removal at once. Clearing body afterwards makes a
                // second call skip this block and makes IsRemoved return true.
                world.RemoveBody(body);
                world.ProcessChanges();
            }
            body = null;

            /* Dispose texture if there one */
            if (type == Type.Glyph && texture[0] != null)
            {
                // Only glyph textures are disposed. The other types load through
                // ContentManager.Load, which caches assets by name and gives every loader the same
                // instance, so disposing one would pull it from under every object sharing it.
                texture[0].Dispose();
            }
        }



        /*
         * Returns whether body was removed from world
         */
        public bool IsRemoved()
        {
            return (body == null);
        }



        /*
         * Returns whether body is out of users view
         */
        public bool IsOutOfSight()
        {
            bool isOutOfSight = false;
            if (body != null)
            {
                // The thresholds are in pixels: more than 150 left of zero, beyond 630 on the
                // right, or below 950. There is no top bound, so bodies placed above the view
                // count as in sight while they fall in. A removed object returns false, so callers
                // test IsRemoved for that case.
                if (body.Position.X < Global.ToMeter(-150) || body.Position.X > Global.ToMeter(630) || body.Position.Y > Global.ToMeter(950))
                {
                    isOutOfSight = true;
                }
            }
            return isOutOfSight;
        }



        /*
         * Sets angular velocity
         */
        public void SetAngularVelocity(float velocity)
        {
            if (body != null)
            {
                // Does nothing before InitializePhysics or after Remove.
                body.AngularVelocity = velocity;
            }
        }



        /*
         * Sets position
         */
        public void SetPosition(Vector2 position)
        {
            if (body != null)
            {
                // Takes pixels like InitializePhysics. Only the position changes, so rotation and
                // velocities carry over.
                body.Position = Global.ToMeter(position);
            }
        }



        /*
         * Returns width
         */
        public float GetWidth()
        {
            // For glyphs this is the trimmed collision width rather than the drawn sprite width;
            // for the pencil it is the clamped length.
            return width;
        }



        /*
         * Draws body
         */
        public void Draw(SpriteBatch spriteBatch)
        {
            if (body != null)
            {
                // The pencil is drawn as three sprites that follow its fitted fixtures. The tip
                // and eraser art keep their size and shift inward by half the removed length. The
                // shaft is cropped to width - 115 pixels, so for width 200 it shows 85 pixels
                // starting at source x 165.
                if (type == Type.Pencil)
                {
                    // Pencil shadow 
                    spriteBatch.Draw(shadowTexture[0], Global.GetBodyDrawPosition(body) + new Vector2(-6, 8), shadowTexture[0].Bounds, Color.White, body.Rotation,
                        Global.GetTextureCentroid(shadowTexture[0]) + new Vector2(155 - (int)((365 - width) / 2), 0), 1f, SpriteEffects.None, 0.6f);

                    // The shaft origin x is 125 minus half the removed length, truncated to an
                    // integer, so the crop lines up with the shortened fixture. For width 200 it
                    // is 125 - 82 = 43.
                    spriteBatch.Draw(shadowTexture[1], Global.GetBodyDrawPosition(body) + new Vector2(-6, 8), new Rectangle((int)(365 - width), 0, (int)(width - 115), shadowTexture[1].Height), Color.White, body.Rotation,
                        new Vector2(125 - (int)((365 - width) / 2), shadowTexture[1].Height / 2 + 0.5f), 1f, SpriteEffects.None, 0.6f);

                    spriteBatch.Draw(shadowTexture[2], Global.GetBodyDrawPosition(body) + new Vector2(-6, 8), shadowTexture[2].Bounds, Color.White, body.Rotation,
                        Global.GetTextureCentroid(shadowTexture[2]) + new Vector2(-151 + (int)((366 - width) / 2), 0), 1f, SpriteEffects.None, 0.6f);

                    // The sprites repeat the shadow calls without the (-6, 8) offset and at depth
                    // 0.59 instead of 0.6. That offset is added in screen space and never rotated,
                    // so shadows fall the same way at every body angle.
                    spriteBatch.Draw(texture[0], Global.GetBodyDrawPosition(body), texture[0].Bounds, Color.White, body.Rotation,
                        Global.GetTextureCentroid(texture[0]) + new Vector2(155 - (int)((365 - width) / 2), 0), 1f, SpriteEffects.None, 0.59f);

                    spriteBatch.Draw(texture[1], Global.GetBodyDrawPosition(body), new Rectangle((int)(365 - width), 0, (int)(width - 115), texture[1].Height), Color.White, body.Rotation,
                        new Vector2(125 - (int)((365 - width) / 2), texture[1].Height / 2), 1f, SpriteEffects.None, 0.59f);

                    spriteBatch.Draw(texture[2], Global.GetBodyDrawPosition(body), texture[2].Bounds, Color.White, body.Rotation,
                        Global.GetTextureCentroid(texture[2]) + new Vector2(-150 + (int)((365 - width) / 2), 0), 1f, SpriteEffects.None, 0.59f);
                }
                else
                {
                    if (shadowTexture[0] != null)
                    {
                        // Other types draw one shadow at an unrotated screen offset of (-2, 3);
                        // glyphs skip this because their shadow is null.
                        spriteBatch.Draw(shadowTexture[0], Global.GetBodyDrawPosition(body) + new Vector2(-2, 3), shadowTexture[0].Bounds, Color.White, body.Rotation,
                        Global.GetTextureCentroid(shadowTexture[0]), scale, SpriteEffects.None, 0.6f);
                    }

                    if (texture[0] != null)
                    {
                        // The origin is lowered by half the accent height so the sprite lines up
                        // with the glyph box raised in InitializePhysics. For other types
                        // umlautHeight is zero and the texture centre is the origin.
                        spriteBatch.Draw(texture[0], Global.GetBodyDrawPosition(body), texture[0].Bounds, Color.White, body.Rotation,
                            Global.GetTextureCentroid(texture[0]) + new Vector2(0, umlautHeight / 2), scale, SpriteEffects.None, 0.59f);
                    }

                    // If another texture exists
                    if (texture.Count() > 1 && texture[1] != null)
                    {
                        // Only Diamond and Renlevan draw a second layer, and both use rotation 0,
                        // so the overlay stays upright while the body spins. The diamond's overlay
                        // sits 10 pixels right and 10 up at depth 0.4; the Renlevan overlay is
                        // centred at depth 0.69.
                        if (type == Type.Diamond)
                        {
                            spriteBatch.Draw(texture[1], Global.GetBodyDrawPosition(body) + new Vector2(10, -10), texture[1].Bounds, Color.White, 0, Global.GetTextureCentroid(texture[1]), 1f, SpriteEffects.None, 0.4f);
                        }
                        else if (type == Type.Renlevan)
                        {
                            spriteBatch.Draw(texture[1], Global.GetBodyDrawPosition(body), texture[1].Bounds, Color.White, 0, Global.GetTextureCentroid(texture[1]), 1f, SpriteEffects.None, 0.69f);
                        }
                    }
                }
            }
        }
    }

}
