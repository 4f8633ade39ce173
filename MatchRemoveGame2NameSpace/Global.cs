/*
 * Converts between physics meters and screen pixels at a fixed scale, and works out the pixel
 * points that sprites are drawn at or rotated around. Body and shape positions are read in meters
 * and returned as pixel centroids. Textures and rectangles yield half-size origins, and text
 * yields a negative half-size offset for centering. The class also rotates vectors, converts
 * angles and loads textures straight from the title's content folder; every member is static and
 * they share only the scale constant.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using System;
using Microsoft.Xna.Framework.Content;
using System.IO;

namespace MatchRemoveGame2NameSpace
{         
    public static class Global
    {
        /// <summary>
        /// Scale used by every conversion here: 30 pixels make one meter, so ToMeter(90) gives 3
        /// and ToPixel(2) gives 60.
        /// </summary>
        private const float pixelInMeter = 30.0f;
        public static float ToMeter(float pixel)
        {
            return pixel / pixelInMeter;
        }
        public static Vector2 ToMeter(Vector2 vector)
        {
            return vector / pixelInMeter;
        }
        public static float ToPixel(float meter)
        {
            return meter * pixelInMeter;
        }
        public static Vector2 ToPixel(Vector2 vector)
        {
            return vector * pixelInMeter;
        }
        /// <summary>
        /// GetBodyDrawPosition
        /// </summary>
        public static Vector2 GetBodyDrawPosition(Body body)
        {
            Vector2 returnPosition = new Vector2(0.0f);
            // Only the body origin is scaled; its rotation and fixture offsets are not applied.
            returnPosition = body.Position * pixelInMeter;
            return returnPosition;
        }
        /// <summary>
        /// GetShapeDrawPosition
        /// </summary>
        public static Vector2 GetShapeDrawPosition(PolygonShape shape)
        {
            Vector2 returnPosition = new Vector2(0.0f);
            // Uses the shape's local vertices, so the centroid is relative to its body rather than
            // a world position.
            returnPosition = shape.Vertices.GetCentroid() * pixelInMeter;
            return returnPosition;
        }
        public static Vector2 GetStringDrawPosition(string text, SpriteFont font)
        {
            Vector2 centroid = font.MeasureString(text);
            // Negated half of the measured size, e.g. text measuring 100 by 20 gives (-50, -10);
            // adding it to a center point centers the text there.
            centroid.X /= -2.0f;
            centroid.Y /= -2.0f;
            return centroid;
        }
        /// <summary>
        /// GetDrawPosition
        /// </summary>
        public static Vector2 GetDrawPosition(PolygonShape shape, Body body)
        {
           int vertexCount  = shape.Vertices.Count;
            
            Vector2 returnPosition = new Vector2(0.0f);

            Vector2[] worldVertices = new Vector2[vertexCount];

            Transform transform;

            // The transform holds the body's position and rotation, so each local vertex is moved
            // into world meters before the centroid is taken and scaled to pixels.
            body.GetTransform(out transform);

            // Get every vertice position
            for (int i = 0; i < vertexCount; i++)
            {
                worldVertices[i] = MathUtils.Multiply(ref transform, shape.Vertices[i]);
            }
            // Create new vertices containing all the transformed vertices.
            Vertices vertices = new Vertices(worldVertices);

            returnPosition = vertices.GetCentroid() * pixelInMeter;
            return returnPosition;
        }
        /// <summary>
        /// getTextureCentroid
        /// </summary>
        public static Vector2 GetTextureCentroid(Texture2D texture)
        {
            // Integer halving rounds odd sizes down, so a 31 by 20 texture gives (15, 10).
            Vector2 centroid = new Vector2(0.0f);

            // Calculate texture's origin.
            centroid.X = texture.Width / 2;
            centroid.Y = texture.Height / 2;

            return centroid;
        }
        /// <summary>
        /// GetRectangleCentroid
        /// </summary>
        public static Vector2 GetRectangleCentroid(Rectangle rectangle)
        {
            Vector2 centroid = new Vector2(0.0f);

            // Calculate rectangle's origin.
            centroid.X = rectangle.Width / 2;
            centroid.Y = rectangle.Height / 2;

            return centroid;
        }
        /// <summary>
        /// Vector2ToPoint
        /// </summary>
        public static Point Vector2ToPoint(Vector2 vector)
        {
            // Casting truncates toward zero: (2.7, -1.5) becomes (2, -1).
            return new Point() { X = (int)vector.X, Y = (int)vector.Y };
        }
        /// <summary>
        /// rotateVector
        /// </summary>
        public static Vector2 RotateVector(Vector2 vector, Vector2 origin, float angle)
        {
            // Shifts origin to zero, rotates about the Z axis by angle radians, then shifts back.
            return Vector2.Transform(vector - origin, Matrix.CreateRotationZ(angle)) + origin;
        }
        /// <summary>
        /// rotate Vector
        /// </summary>
        public static Vector2 Rotate(Vector2 vector, Vector2 origin, float angle)
        {
            // Keeps only the vector's length and points it at the absolute angle from +X: (3, 4)
            // with angle 0 gives (5, 0).
            double radius = Math.Sqrt(Math.Pow(vector.X, 2) + Math.Pow(vector.Y, 2));

            return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
        }
        /// <summary>
        /// DegreesToRadians
        /// </summary>
        public static float DegreesToRadians(float degrees)
        {
            return (float)(degrees * Math.PI / 180);
        }
        /// <summary>
        /// RadiansToDegrees
        /// </summary>
        public static float RadiansToDegrees(float radians)
        {
            return (float)(radians / Math.PI * 180);
        }
        /// <summary>
        /// LoadTextureStream
        /// </summary>
        public static Texture2D LoadTextureStream(GraphicsDevice graphicsDevice, string graphicsContent)
        {
            Texture2D result = null;
            // Decodes the raw image file from Content/graphics in title storage; the stream is
            // disposed once decoding ends.
            using (Stream stream = TitleContainer.OpenStream("Content/graphics/" + graphicsContent))
                result = Texture2D.FromStream(graphicsDevice, stream);
            return result;
        }
        /// <summary>
        /// LoadTextureStream
        /// </summary>
        public static Texture2D LoadTextureStream(GraphicsDevice graphicsDevice, string graphicsContent, int width, int height)
        {        
            return LoadTextureStream(graphicsDevice, graphicsContent);
        }
    }
}
