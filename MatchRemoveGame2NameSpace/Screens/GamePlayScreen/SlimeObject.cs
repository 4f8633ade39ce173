using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;

namespace MatchRemoveGame2NameSpace.Screens.GamePlayScreen
{
    /// <summary>
    /// One piece of a snail's slime trail: a small static body, drawn under the snail. A match that
    /// touches it sticks (Match does the sticking when it finds a SlimeObject as UserData).
    /// </summary>
    public class SlimeObject
    {
        Body body;
        World world;

        public SlimeObject(World worldRef, Vector2 position, float rotation)
        {
            world = worldRef;
            Texture2D texture = GameplayScreen.slimeTexture;
            body = BodyFactory.CreateRectangle(world, Global.ToMeter(texture.Width), Global.ToMeter(texture.Height),
                1, Global.ToMeter(position));
            body.BodyType = BodyType.Static;
            body.IsStatic = true;
            body.Rotation = rotation;
            body.UserData = this;
            world.ProcessChanges();
        }

        public void Remove()
        {
            world.RemoveBody(body);
            world.ProcessChanges();
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            Texture2D texture = GameplayScreen.slimeTexture;
            spriteBatch.Draw(texture, Global.GetBodyDrawPosition(body), null, Color.White, body.Rotation,
                Global.GetTextureCentroid(texture), 1f, SpriteEffects.None, 0.75f);
        }
    }
}
